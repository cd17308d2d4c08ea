// Stand-in for the ZABA, ERSTE and ERSTE PAYTEN card terminals (stubs/): speaks one protocol on
// stdin/stdout, to be joined to a pseudo-terminal by socat:
//   socat pty,raw,echo=0,link=/tmp/ttyZABA EXEC:"dotnet Terminal.dll zaba [--decline]"
// For each request frame (STX ... ETX LRC, LRC = XOR of the bytes after the first STX) it checks the
// checksum (NAK when wrong), answers ACK, and after a pause a response built from the request:
// amount, sequence number and transaction type come from the request; card data, approval code,
// date and time are its own. Totals add up what it approved since it started. --decline refuses, at once:
// the refusal goes out together with the ACK.
using System.Text;

const byte STX = 2, ETX = 3, ACK = 6, NAK = 21, FS = 28;
string protocol = args.Length > 0 ? args[0] : "zaba";
bool decline = args.Contains("--decline");
int pause = 800;
Stream input = Console.OpenStandardInput(), output = new BufferedStream(Console.OpenStandardOutput());
decimal sales = 0, refunds = 0;
int salesCount = 0, refundsCount = 0, approvals = 0, pending = -1;

while (true)
{
    byte[] frame = ReadFrame();
    if (frame == null) return;
    int first = Array.IndexOf(frame, STX);
    byte lrc = 0;
    for (int i = first + 1; i < frame.Length - 1; i++) lrc ^= frame[i];
    if (lrc != frame[^1])
    {
        Log("bad checksum");
        output.Write(new[] { NAK });
        output.Flush();
        continue;
    }
    string text = Encoding.Latin1.GetString(frame, first + 1, frame.Length - first - 3).TrimStart((char)STX);
    string[] fields = text.Split((char)FS);
    Log("request " + text.Replace((char)FS, '|'));
    output.Write(new[] { ACK });
    if (!decline)
    {
        output.Flush();
        Thread.Sleep(pause);
    }

    if (protocol == "zaba") Send(Zaba(fields));
    else
    {
        string answer = Erste(fields);
        if (protocol == "payten" && !decline && answer.Contains((char)FS))
        {
            Send("20000000PRICEKAJTE - PIN");
            ReadAck();
            Thread.Sleep(pause);
        }
        Send(answer);
    }
    ReadAck();
}

string Zaba(string[] fields)
{
    // Request: type FS amount FS FS FS FS sequence FS; B = total, C = end of day.
    string type = fields[0];
    if (type == "B" || type == "C")
    {
        string totals = Totals(type);
        if (type == "C") ResetTotals();
        return type + (char)FS + totals;
    }
    decimal amount = decimal.Parse(fields[1]) / 100;
    bool ok = !decline;
    if (ok) Book(type == "1" ? amount : -amount);
    string reference = (approvals % 1000000).ToString("000000");
    return Join("4111********1111", "VISA", "12/28", type == "1" ? "01" : type, fields[1], reference,
        "DUCAN DEMO D.O.O.", DateTime.Now.ToString("yyyyMMddHHmm"), ok ? "A" + reference[1..] : "",
        ok ? "10" : "05", "ZB000001", "MID000000001", (ok ? "ODOBRENO" : "ODBIJENO").PadRight(26));
}

string Erste(string[] fields)
{
    // Request header: [STX]0p TID(2) SID(2) seq(4) type(2) ...; p = 0 payment/storno, 1 admin.
    string header = fields[0];
    string ids = header.Substring(2, 4), seq = header.Substring(6, 4), type = header.Substring(10, 2);
    if (header[1] == '1')
    {
        string totals = Totals(type);
        if (type == "10") ResetTotals();
        return totals;
    }
    decimal amount = decimal.Parse(fields[1]) / 100;
    bool ok = !decline;
    if (ok) Book(type == "01" ? amount : -amount);
    if (!ok && protocol == "payten") return "22000000ODBIJENO - KARTICA NIJE PRIHVACENA";
    var now = DateTime.Now;
    string[] answer = new string[34];
    for (int i = 0; i < answer.Length; i++) answer[i] = "";
    answer[0] = "00" + ids + seq + type + (ok ? "01" : "05") + (approvals % 1000000).ToString("000000") + "0000" + now.ToString("ddMMyyHHmmss");
    answer[1] = "1"; answer[2] = fields[1]; answer[3] = seq; answer[4] = ok ? "00" : "05"; answer[5] = ok ? "OK" : "NOK";
    answer[6] = "C"; answer[7] = "5555********4444"; answer[8] = "1228";
    answer[12] = ok ? "AP" + (approvals % 10000).ToString("0000") : ""; answer[13] = "A0000000041010";
    answer[14] = "ER000001"; answer[15] = "MID000000002"; answer[16] = "MASTERCARD"; answer[17] = type == "01" ? "PRODAJA" : "STORNO";
    answer[18] = "EUR"; answer[19] = "DUCAN DEMO"; answer[20] = "ILICA 1, ZAGREB"; answer[23] = ok ? "ODOBRENO" : "ODBIJENO";
    answer[31] = "A0000000041010"; answer[33] = "0";
    return string.Join((char)FS, answer);
}

void Book(decimal amount)
{
    approvals++;
    if (amount >= 0) { sales += amount; salesCount++; }
    else { refunds -= amount; refundsCount++; }
}

string Totals(string type)
{
    long s = (long)(sales * 100), r = (long)(refunds * 100);
    if (protocol == "payten")
        return $"{type};{salesCount:0000}{s};0;{refundsCount:0000}{r};0;{0:0000}0";
    return $"{type};{s};{refundsCount};{r};0;0";
}

void ResetTotals()
{
    sales = refunds = 0;
    salesCount = refundsCount = 0;
}

string Join(params string[] parts) => string.Join((char)FS, parts);

void Send(string body)
{
    byte[] bytes = Encoding.Latin1.GetBytes(body + (char)ETX);
    byte lrc = 0;
    foreach (byte b in bytes) lrc ^= b;
    output.Write(new[] { STX });
    output.Write(bytes);
    output.Write(new[] { lrc });
    output.Flush();
    Log("response " + body.Replace((char)FS, '|'));
}

void ReadAck()
{
    // A program that ends on the answer sends no ACK: a new request may come instead.
    int b = input.ReadByte();
    if (b == STX) pending = STX;
    Log(b == ACK ? "ACK" : "no ACK");
}

byte[] ReadFrame()
{
    var frame = new List<byte>();
    int b = pending;
    pending = -1;
    while (b != STX)
        if ((b = input.ReadByte()) < 0) return null;
    frame.Add(STX);
    while ((b = input.ReadByte()) != ETX)
    {
        if (b < 0) return null;
        frame.Add((byte)b);
    }
    frame.Add(ETX);
    if ((b = input.ReadByte()) < 0) return null;
    frame.Add((byte)b);
    return frame.ToArray();
}

static void Log(string message) => Console.Error.WriteLine($"terminal: {message}");
