// Stand-in for Teya's cloud API (stubs/): the OAuth device flow and token refresh of id.teya.com and
// the PosLink endpoints of api.teya.com that Ixletra calls, on 127.0.0.1 only, with in-memory state.
// Clients, stores and terminals come from data.json. A payment request moves on as it is polled:
// NEW, IN_PROGRESS, then SUCCESSFUL (FAILED when started with --fail) unless it is cancelled.
// The device is verified when its verification link is opened. Usage: TeyaApi [port] [--fail]
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Imitates the Teya device sign-in, token and PosLink routes over plain HTTP on loopback. Devices,
// tokens and payment requests live in three dictionaries that are lost on exit, unlike the real
// service, which keeps them. The token route fills the token table, and each PosLink route checks
// it for a live access token before it answers.
int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5180;
bool fail = args.Contains("--fail");
string baseUrl = $"http://127.0.0.1:{port}";
JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
const int tokenLifetime = 3600, pollsInProgress = 2;
// A blank 1x1 PNG stands in for the QR code.
const string blankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

var devices = new ConcurrentDictionary<string, Device>();
var tokens = new ConcurrentDictionary<string, Token>();
var payments = new ConcurrentDictionary<string, Payment>();
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(baseUrl);
builder.Logging.ClearProviders();
var app = builder.Build();

bool KnownClient(string id, string secret) =>
    data["clients"].AsArray().Any(c => (string)c["client_id"] == id && (string)c["client_secret"] == secret);
IResult Error(int status, string error, string description) =>
    Results.Json(new { error, error_description = description }, statusCode: status);
bool Authorized(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.TryGetValue(header[7..], out Token token) && !token.Refresh && token.Expires > DateTime.UtcNow;
}
object NewTokens(string client)
{
    string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
    tokens[access] = new Token(client, false, DateTime.UtcNow.AddSeconds(tokenLifetime));
    tokens[refresh] = new Token(client, true, DateTime.MaxValue);
    return new { access_token = access, refresh_token = refresh, expires_in = tokenLifetime, token_type = "Bearer", scope = "poslink" };
}
JsonNode Store(string id) => data["stores"].AsArray().FirstOrDefault(s => (string)s["id"] == id);

app.MapPost("/oauth/v2/device", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!KnownClient(form["client_id"], form["client_secret"])) return Error(401, "invalid_client", "Unknown client");
    // The device code issued here never expires, although 300 seconds are announced. This differs
    // from the OAuth device flow of RFC 8628, where polling after expiry gives expired_token.
    var device = new Device(Guid.NewGuid().ToString("N"), Random.Shared.Next(100000, 999999).ToString(), form["client_id"]);
    devices[device.Code] = device;
    string link = $"{baseUrl}/device?user_code={device.UserCode}";
    return Results.Json(new
    {
        device_code = device.Code, user_code = device.UserCode, interval = 1, expires_in = 300,
        verification_uri = $"{baseUrl}/device", verification_url = $"{baseUrl}/device",
        verification_uri_complete = link, verification_url_complete = link, qr_code = "data:image/png;base64," + blankPng
    });
});

app.MapGet("/device", (string user_code) =>
{
    if (string.IsNullOrEmpty(user_code))
        return Results.Content("<form>User code: <input name=\"user_code\"> <button>Verify</button></form>", "text/html");
    Device device = devices.Values.FirstOrDefault(d => d.UserCode == user_code);
    if (device == null) return Results.NotFound("Unknown user code");
    // Anyone who knows the user code verifies the device without signing in, unlike the real
    // sign-in page, where the user must log in before the device is approved.
    device.Verified = true;
    return Results.Text("Device verified. You can close this page.");
});

app.MapPost("/oauth/v2/oauth-token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] == "refresh_token")
    {
        string basic = request.Headers.Authorization.ToString();
        string[] client = basic.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(basic[6..])).Split(':', 2) : new[] { "", "" };
        if (client.Length < 2 || !KnownClient(client[0], client[1])) return Error(401, "invalid_client", "Unknown client");
        if (!tokens.TryRemove(form["refresh_token"].ToString(), out Token old) || !old.Refresh || old.Client != client[0])
            return Error(400, "invalid_grant", "Unknown refresh token");
        return Results.Json(NewTokens(client[0]));
    }
    if (!KnownClient(form["client_id"], form["client_secret"])) return Error(401, "invalid_client", "Unknown client");
    if (!devices.TryGetValue(form["device_code"].ToString(), out Device device) || device.Client != form["client_id"])
        return Error(400, "invalid_grant", "Unknown device code");
    if (!device.Verified) return Error(400, "authorization_pending", "The user has not verified the device yet");
    devices.TryRemove(device.Code, out _);
    return Results.Json(NewTokens(device.Client));
});

app.MapGet("/poslink/v1/stores", (HttpRequest request) =>
    !Authorized(request) ? Results.Unauthorized()
    : Results.Json(new { stores = data["stores"].AsArray().Select(s => new { id = (string)s["id"], name = (string)s["name"], address = s["address"] }) }));

app.MapGet("/poslink/v1/stores/{id}/terminals", (HttpRequest request, string id) =>
    !Authorized(request) ? Results.Unauthorized()
    : Store(id) == null ? Error(404, "not_found", "Unknown store")
    : Results.Json(new { terminals = Store(id)["terminals"] }));

app.MapPost("/poslink/v1/payment-requests", async (HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    JsonNode body = await JsonNode.ParseAsync(request.Body);
    JsonNode store = Store((string)body["store_id"]);
    if (store == null || !store["terminals"].AsArray().Any(t => (string)t["terminal_id"] == (string)body["terminal_id"]))
        return Error(400, "invalid_request", "Unknown store or terminal");
    int amount = (int)body["requested_amount"]["amount"];
    if (amount <= 0) return Error(400, "invalid_request", "Amount must be positive");
    var payment = new Payment
    {
        Id = Guid.NewGuid().ToString(), StoreId = (string)body["store_id"], TerminalId = (string)body["terminal_id"],
        SourceReferenceId = (string)body["source_reference_id"], EposInstanceId = (string)body["epos_instance_id"],
        TransactionType = (string)body["transaction_type"] ?? "SALE", Amount = amount, Tip = (int?)body["requested_amount"]["tip"] ?? 0,
        Currency = (string)body["requested_amount"]["currency"] ?? "EUR", CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow, Status = "NEW"
    };
    payments[payment.Id] = payment;
    return Results.Json(payment.Json(), statusCode: 201);
});

app.MapGet("/poslink/v1/payment-requests/{id}", (HttpRequest request, string id) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    if (!payments.TryGetValue(id, out Payment payment)) return Error(404, "not_found", "Unknown payment request");
    lock (payment)
    {
        JsonObject answer = payment.Json();
        payment.Polls++;
        if (payment.Status == "NEW") payment.Move("IN_PROGRESS", null);
        else if (payment.Status == "CANCELLING") payment.Move("CANCELLED", "CANCELLED_BY_EPOS");
        else if (payment.Status == "IN_PROGRESS" && payment.Polls > pollsInProgress)
        {
            // The outcome depends only on the --fail switch and on the number of polls, not on any
            // card or terminal. For example, with pollsInProgress at 2, the first poll moves NEW
            // to IN_PROGRESS, and the fourth poll settles the request.
            if (fail) payment.Move("FAILED", "DECLINED_BY_CARD_ISSUER");
            else
            {
                payment.Move("SUCCESSFUL", null);
                payment.GatewayPaymentId = "gw_" + Guid.NewGuid().ToString("N")[..20];
                payment.Authorisation = Random.Shared.Next(100000, 999999).ToString();
            }
        }
        return Results.Json(answer);
    }
});

app.MapGet("/poslink/v1/payment-requests", (HttpRequest request, string store_id, string terminal_id, string transaction_type, string status,
    DateTime? start_date_time, DateTime? end_date_time, int? limit, int? offset, string sort) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    var found = payments.Values.Where(x =>
        (string.IsNullOrEmpty(store_id) || x.StoreId == store_id) && (string.IsNullOrEmpty(terminal_id) || x.TerminalId == terminal_id) &&
        (string.IsNullOrEmpty(transaction_type) || x.TransactionType == transaction_type) && (string.IsNullOrEmpty(status) || x.Status == status) &&
        (start_date_time == null || x.CreatedAt >= start_date_time.Value.ToUniversalTime()) &&
        (end_date_time == null || x.CreatedAt <= end_date_time.Value.ToUniversalTime())).ToList();
    found = sort == "DESC" ? found.OrderByDescending(x => x.CreatedAt).ToList() : found.OrderBy(x => x.CreatedAt).ToList();
    int take = Math.Clamp(limit ?? 20, 1, 100), skip = Math.Max(offset ?? 0, 0);
    return Results.Json(new
    {
        pagination = new { limit = take, offset = skip, total_count = found.Count },
        payment_requests = found.Skip(skip).Take(take).Select(x => x.Json())
    });
});

app.MapMethods("/poslink/v2/payment-requests/{id}", new[] { "PATCH" }, async (HttpRequest request, string id) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    if (!payments.TryGetValue(id, out Payment payment)) return Error(404, "not_found", "Unknown payment request");
    JsonNode body = await JsonNode.ParseAsync(request.Body);
    lock (payment)
    {
        if ((string)body["status"] != "CANCELLING" || (payment.Status != "NEW" && payment.Status != "IN_PROGRESS"))
            return Error(409, "conflict", "Payment request is " + payment.Status);
        payment.Move("CANCELLING", null);
        return Results.Json(new { payment_request_id = payment.Id, status = payment.Status, update_at = payment.UpdatedAt.ToString("o") });
    }
});

app.MapPost("/poslink/v1/refunds", async (HttpRequest request) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    JsonNode body = await JsonNode.ParseAsync(request.Body);
    string gateway = (string)body["gateway_payment_id"];
    int amount = (int)body["amount"];
    Payment payment = payments.Values.FirstOrDefault(x => x.GatewayPaymentId != null && x.GatewayPaymentId == gateway);
    if (payment == null) return Error(404, "not_found", "Unknown gateway payment id");
    lock (payment)
    {
        // A refund succeeds at once whenever it fits within what is left of the payment. For
        // example, after 1000 of 1500 has been refunded, 600 fails and 500 succeeds. Nothing is
        // sent to a terminal.
        bool covered = amount > 0 && amount <= payment.Amount - payment.Refunded;
        if (covered) payment.Refunded += amount;
        return Results.Json(new
        {
            id = Guid.NewGuid().ToString(), amounts = new { amount, currency = payment.Currency },
            transaction_id = Guid.NewGuid().ToString("N"), gateway_payment_id = gateway,
            status = covered ? "SUCCESSFUL" : "FAILED", status_reason = covered ? null : "AMOUNT_NOT_COVERED",
            created_at = DateTime.UtcNow.ToString("o")
        });
    }
});

Console.WriteLine($"Teya API stand-in listening on {baseUrl}");
app.Run();

record Device(string Code, string UserCode, string Client) { public bool Verified { get; set; } }
record Token(string Client, bool Refresh, DateTime Expires);

class Payment
{
    public string Id, StoreId, TerminalId, SourceReferenceId, EposInstanceId, TransactionType, Currency, Status, StatusReason, GatewayPaymentId, Authorisation;
    public int Amount, Tip, Refunded, Polls;
    public DateTime CreatedAt, UpdatedAt;

    public void Move(string status, string reason)
    {
        Status = status;
        StatusReason = reason;
        UpdatedAt = DateTime.UtcNow;
    }

    public JsonObject Json()
    {
        var json = new JsonObject
        {
            ["payment_request_id"] = Id, ["store_id"] = StoreId, ["terminal_id"] = TerminalId, ["source_reference_id"] = SourceReferenceId,
            ["epos_instance_id"] = EposInstanceId, ["transaction_type"] = TransactionType, ["status"] = Status, ["status_reason"] = StatusReason,
            ["requested_amount"] = new JsonObject { ["amount"] = Amount, ["tip"] = Tip, ["currency"] = Currency },
            ["created_at"] = CreatedAt.ToString("o"), ["updated_at"] = UpdatedAt.ToString("o")
        };
        if (Status == "SUCCESSFUL")
        {
            json["gateway_payment_id"] = GatewayPaymentId;
            // The card details are the same fixed values for every successful payment, unlike the
            // real API, which reports the card that was actually presented.
            json["metadata"] = new JsonObject
            {
                ["payment_method_details"] = new JsonObject
                {
                    ["card"] = new JsonObject { ["last4"] = "4242", ["issuing_country"] = "HR", ["brand"] = "VISA", ["type"] = "DEBIT" },
                    ["entry_mode"] = "CONTACTLESS", ["verification_method"] = "ON_DEVICE", ["application_id"] = "A0000000031010",
                    ["mid"] = "TEYAMID0001", ["response_code"] = "00", ["authorisation_code"] = Authorisation
                }
            };
        }
        return json;
    }
}
