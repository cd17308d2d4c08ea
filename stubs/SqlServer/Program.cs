// Stand-in for the cash register's SQL Server (stubs/): a TDS listener on 127.0.0.1 that runs
// each SQL batch on an in-memory SQLite database made from db/schema.sql and seed.sql.
// Only the T-SQL that Ixletra's uttp sends is rewritten for SQLite: TOP n, ISNULL(, LEN(,
// CONVERT(datetime,'...',104|108). Usage: SqlServer [port] (default 1433).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Answers TDS from one in-memory SQLite database, unlike SQL Server, which keeps its data on disk.
// Every change is lost when this process ends, and all connections share one database and run
// their batches one at a time under a lock on it.
int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string root = FindRoot(AppContext.BaseDirectory);
// Declared DECIMAL columns with their precision and scale, read from the schema.
var decimals = Regex.Matches(File.ReadAllText(Path.Combine(root, "db", "schema.sql")), @"^\s*(\w+)\s+(?:DECIMAL|NUMERIC)\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)", RegexOptions.Multiline)
    .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => (precision: byte.Parse(m.Groups[2].Value), scale: byte.Parse(m.Groups[3].Value)));
var db = new SqliteConnection("Data Source=:memory:");
db.Open();
foreach (string file in new[] { Path.Combine(root, "db", "schema.sql"), Path.Combine(root, "stubs", "SqlServer", "seed.sql") })
{
    using var cmd = db.CreateCommand();
    cmd.CommandText = File.ReadAllText(file);
    cmd.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

static string FindRoot(string dir)
{
    while (!File.Exists(Path.Combine(dir, "db", "schema.sql")))
        dir = Path.GetDirectoryName(dir.TrimEnd('/')) ?? throw new FileNotFoundException("db/schema.sql");
    return dir;
}

void Serve(TcpClient client)
{
    using (client)
    {
        NetworkStream stream = client.GetStream();
        try
        {
            while (ReadMessage(stream, out byte type, out byte[] data))
            {
                var tokens = new MemoryStream();
                if (type == 0x12) tokens.Write(PreLogin());
                else if (type == 0x10) Login(tokens);
                else if (type == 0x01)
                {
                    int headers = BitConverter.ToInt32(data, 0);
                    lock (db) Batch(Encoding.Unicode.GetString(data, headers, data.Length - headers), tokens);
                }
                else Done(tokens, 0, 0, 0);
                Send(stream, tokens.ToArray());
            }
        }
        catch (IOException) { }
    }
}

static bool ReadMessage(Stream stream, out byte type, out byte[] data)
{
    var message = new MemoryStream();
    byte[] header = new byte[8];
    type = 0;
    do
    {
        if (!ReadExactly(stream, header, 8)) { data = null; return false; }
        type = header[0];
        byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
        if (!ReadExactly(stream, body, body.Length)) { data = null; return false; }
        message.Write(body);
    } while ((header[1] & 0x01) == 0);
    data = message.ToArray();
    return true;
}

static bool ReadExactly(Stream stream, byte[] buffer, int count)
{
    int read = 0;
    while (read < count)
    {
        int n = stream.Read(buffer, read, count - read);
        if (n == 0) return false;
        read += n;
    }
    return true;
}

static void Send(Stream stream, byte[] payload)
{
    const int max = 4096 - 8;
    int offset = 0;
    byte packetId = 1;
    do
    {
        int n = Math.Min(max, payload.Length - offset);
        bool last = offset + n == payload.Length;
        byte[] packet = new byte[n + 8];
        packet[0] = 0x04;
        packet[1] = (byte)(last ? 0x01 : 0x00);
        packet[2] = (byte)((n + 8) >> 8);
        packet[3] = (byte)(n + 8);
        packet[6] = packetId++;
        Array.Copy(payload, offset, packet, 8, n);
        stream.Write(packet);
        offset += n;
    } while (offset < payload.Length);
}

static byte[] PreLogin()
{
    // VERSION (6 bytes), ENCRYPTION = 0x02 (not supported), INSTOPT, terminator.
    return new byte[] { 0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x02, 0, 23, 0, 1, 0xFF,
                        10, 0, 0, 0, 0, 0, 0x02, 0x00 };
}

// Every login is accepted without reading the login packet, unlike SQL Server, which checks the
// user name and password and can refuse the connection.
static void Login(MemoryStream tokens)
{
    var env = new MemoryStream();
    env.WriteByte(1); BVarChar(env, "ixletra"); BVarChar(env, "master");
    Token(tokens, 0xE3, env.ToArray());
    Token(tokens, 0xE3, new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
    var ack = new MemoryStream();
    ack.WriteByte(1); ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
    BVarChar(ack, "SQL Server stand-in"); ack.Write(new byte[] { 10, 0, 0, 0 });
    Token(tokens, 0xAD, ack.ToArray());
    Done(tokens, 0, 0, 0);
}

void Batch(string sql, MemoryStream tokens)
{
    using var cmd = db.CreateCommand();
    cmd.CommandText = Rewrite(sql);
    try
    {
        using SqliteDataReader reader = cmd.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            Done(tokens, 0x10, 0xC3, reader.RecordsAffected);
            return;
        }
        var kinds = new (char kind, int scale)[reader.FieldCount];
        var meta = new MemoryStream();
        meta.Write(BitConverter.GetBytes((short)reader.FieldCount));
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string declared = reader.GetDataTypeName(i).ToUpperInvariant();
            meta.Write(new byte[] { 0, 0, 0, 0, 0x01, 0 });
            if ((declared.StartsWith("DECIMAL") || declared.StartsWith("NUMERIC")) && decimals.TryGetValue(reader.GetName(i).ToLowerInvariant(), out var type))
            {
                kinds[i] = ('N', type.scale);
                meta.Write(new byte[] { 0x6C, 17, type.precision, type.scale });
            }
            else if (declared == "BIT")
            {
                kinds[i] = ('B', 0);
                meta.Write(new byte[] { 0x68, 1 });
            }
            else
            {
                // Any column that is neither a DECIMAL or NUMERIC column found in the schema nor
                // BIT goes out as NVARCHAR text. Integers, dates and the rest therefore reach the
                // client as strings, unlike SQL Server, which sends each column with its own type.
                kinds[i] = ('S', 0);
                meta.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
            }
            BVarChar(meta, reader.GetName(i));
        }
        tokens.WriteByte(0x81);
        tokens.Write(meta.ToArray());
        int rows = 0;
        while (reader.Read())
        {
            rows++;
            tokens.WriteByte(0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (kinds[i].kind == 'N')
                {
                    if (isNull) { tokens.WriteByte(0); continue; }
                    decimal value = Math.Round(Convert.ToDecimal(reader.GetValue(i)), kinds[i].scale);
                    var magnitude = new System.Numerics.BigInteger(Math.Abs(value) * (decimal)Math.Pow(10, kinds[i].scale));
                    byte[] bytes = new byte[16];
                    magnitude.ToByteArray().Take(16).ToArray().CopyTo(bytes, 0);
                    tokens.WriteByte(17);
                    tokens.WriteByte((byte)(value < 0 ? 0 : 1));
                    tokens.Write(bytes);
                }
                else if (kinds[i].kind == 'B')
                {
                    if (isNull) { tokens.WriteByte(0); continue; }
                    tokens.WriteByte(1);
                    tokens.WriteByte((byte)(Convert.ToInt64(reader.GetValue(i)) != 0 ? 1 : 0));
                }
                else if (isNull)
                    tokens.Write(new byte[] { 0xFF, 0xFF });
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                    tokens.Write(BitConverter.GetBytes((ushort)text.Length));
                    tokens.Write(text);
                }
            }
        }
        Done(tokens, 0x10, 0xC1, rows);
    }
    catch (SqliteException e)
    {
        Console.WriteLine($"Error: {e.Message}\n  in: {cmd.CommandText}");
        var error = new MemoryStream();
        // Every SQLite failure is reported as error number 50000 with severity 16, unlike SQL
        // Server, which gives each kind of error its own number.
        error.Write(BitConverter.GetBytes(50000)); error.WriteByte(1); error.WriteByte(16);
        byte[] message = Encoding.Unicode.GetBytes(e.Message);
        error.Write(BitConverter.GetBytes((ushort)e.Message.Length)); error.Write(message);
        BVarChar(error, "stand-in"); BVarChar(error, ""); error.Write(BitConverter.GetBytes(1));
        Token(tokens, 0xAA, error.ToArray());
        Done(tokens, 0x02, 0, 0);
    }
}

// Only these four T-SQL forms are rewritten, so any other T-SQL that SQLite does not accept fails
// here, unlike on SQL Server.
static string Rewrite(string sql)
{
    sql = Regex.Replace(sql, @"CONVERT\s*\(\s*datetime\s*,\s*'(\d\d)\.(\d\d)\.(\d{4})'\s*,\s*104\s*\)", "'$3-$2-$1'", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"CONVERT\s*\(\s*datetime\s*,\s*'(\d\d:\d\d:\d\d)'\s*,\s*108\s*\)", "'1900-01-01 $1'", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
    sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
    Match top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
    if (top.Success)
        sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
    return sql;
}

static void BVarChar(Stream stream, string value)
{
    stream.WriteByte((byte)value.Length);
    stream.Write(Encoding.Unicode.GetBytes(value));
}

static void Token(Stream stream, byte type, byte[] body)
{
    stream.WriteByte(type);
    stream.Write(BitConverter.GetBytes((ushort)body.Length));
    stream.Write(body);
}

static void Done(Stream stream, ushort status, ushort command, int count)
{
    stream.WriteByte(0xFD);
    stream.Write(BitConverter.GetBytes(status));
    stream.Write(BitConverter.GetBytes(command));
    stream.Write(BitConverter.GetBytes((long)count));
}
