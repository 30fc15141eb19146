// Stand-in for the outside servers the payment gateway talks to (banks' payment pages, ATOM token service and payment page, PNB reconciliation, bank-code service, BOB/AXIS lien APIs, RMS). Not the real services.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Npgsql;

var builder = WebApplication.CreateBuilder(args);
// builder.Configuration["urls"] is set by ASPNETCORE_URLS or --urls; otherwise use the fixed stub address.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddHostedService<RmsQueueWorker>();
var app = builder.Build();

var pageLiens = new LienBook();    // bank payment pages, keyed (BankID, FromAccountNo), in rupees
var lienApiLiens = new LienBook(); // BOB / AXIS lien APIs, keyed (bank, AccountNo), in paise
var lastAtomRequest = new Dictionary<string, string>();
var atomTokens = new Dictionary<string, (string TempTxnId, string Token)>(); // issued, by txnid
var atomLock = new object();
var plainJson = new JsonSerializerOptions { PropertyNamingPolicy = null };
var bankCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    ["HDFC Bank"] = "HDFC",
    ["State Bank of India"] = "SBIN",
    ["ICICI Bank"] = "ICIC",
    ["Axis Bank"] = "UTIB",
    ["Punjab National Bank"] = "PUNB",
    ["Bank of Baroda"] = "BARB",
};

// 1. Banks' payment page.
app.MapPost("/bank/pay", async (HttpRequest request) => BankPage(request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty));

IResult BankPage(IFormCollection form)
{
    string Field(string name) => form[name].ToString();
    string bankId = Field("BankID"), account = Field("FromAccountNo"), amountText = Field("Amount");
    string description = Field("Description").Trim().ToUpperInvariant();

    var html = new StringBuilder("<!DOCTYPE html><html><head><title>Bank payment page (stub)</title></head><body>\n");
    html.Append("<h1>Bank payment page (stub)</h1>\n");
    html.Append($"<p>Bank: {Enc(bankId)}</p>\n");
    html.Append($"<p>Reference number: {Enc(Field("TransactionRefNo"))}</p>\n");
    html.Append($"<p>Amount: {Enc(amountText)}</p>\n");
    html.Append($"<p>Account: {Enc(account)}</p>\n");

    if (description is "HOLD" or "RELEASE")
    {
        var key = (bankId, account);
        if (!TryParseAmount(amountText, out var amount) || amount <= 0)
            html.Append("<p>Lien unchanged: invalid amount</p>\n");
        else if (description == "HOLD")
            pageLiens.Hold(key, amount);
        else if (!pageLiens.TryRelease(key, amount))
            html.Append("<p>Release refused: amount exceeds the lien</p>\n");
        html.Append($"<p>Lien: {FormatAmount(pageLiens.Get(key))}</p>\n");
    }

    html.Append("<table border=\"1\">\n<tr><th>Field</th><th>Value</th></tr>\n");
    foreach (var (name, value) in form)
        html.Append($"<tr><td>{Enc(name)}</td><td>{Enc(value.ToString())}</td></tr>\n");
    html.Append("</table>\n</body></html>\n");
    return Results.Content(html.ToString(), "text/html; charset=utf-8");
}

// 2. ATOM token service.
app.MapMethods("/atom/token", new[] { "GET", "POST" }, async (HttpRequest request) =>
{
    var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var (name, value) in request.Query) fields[name] = value.ToString();
    var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    foreach (var (name, value) in form) fields[name] = value.ToString();
    string Field(string name) => fields.TryGetValue(name, out var v) ? v : "";

    // The browser's second stage: the hand-off carries the token issued for its reference number.
    if (Field("TransactionRefNo") != "")
    {
        bool issued;
        lock (atomLock) issued = atomTokens.TryGetValue(Field("TransactionRefNo"), out var t) && t == (Field("TempTransactionId"), Field("Token"));
        return issued ? BankPage(form) : Results.Text("Payment refused: no such token was issued for this reference number", statusCode: 403);
    }
    lock (atomLock) lastAtomRequest = fields;

    bool valid = Field("login") != "" && Field("pass") != "" && Field("txnid") != ""
                 && TryParseAmount(Field("amt"), out var amt) && amt > 0;
    string statusCode = valid ? "OTS0000" : "OTS0401";
    string tempTxnId = valid ? RandomDigits(12) : "";
    string token = valid ? Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() : "";
    if (valid) lock (atomLock) atomTokens[Field("txnid")] = (tempTxnId, token);

    string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><MMP><MERCHANT><RESPONSE>"
        + $"<param name=\"statuscode\">{statusCode}</param>"
        + $"<param name=\"ttype\">{SecurityElement.Escape(Field("ttype"))}</param>"
        + $"<param name=\"tempTxnId\">{tempTxnId}</param>"
        + $"<param name=\"token\">{token}</param>"
        + "<param name=\"txnStage\">1</param>"
        + "</RESPONSE></MERCHANT></MMP>";
    return Results.Content(xml, "text/xml; charset=utf-8");
});

app.MapGet("/atom/last", () =>
{
    lock (atomLock) return Results.Json(lastAtomRequest, plainJson);
});

// 3. PNB reconciliation.
app.MapPost("/pnb/reconcile", async (HttpRequest request) =>
{
    using var reader = new StreamReader(request.Body);
    string body = await reader.ReadToEndAsync();
    string account;
    try
    {
        var doc = XDocument.Parse(body);
        account = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "AccountNo")?.Value.Trim() ?? "";
    }
    catch (System.Xml.XmlException)
    {
        return Results.Text("Bad XML", "text/plain", statusCode: 400);
    }
    decimal lien = pageLiens.Get(("PNBHOLD", account));
    string xml = $"<LienStatusResponse><AccountNo>{SecurityElement.Escape(account)}</AccountNo>"
                 + $"<LienAmount>{FormatAmount(lien)}</LienAmount></LienStatusResponse>";
    return Results.Content(xml, "text/xml; charset=utf-8");
});

// 4. Bank-code service: JSON body {"queryText": "..."} or ?BankName=...
app.MapPost("/bankcode", async (HttpRequest request) =>
{
    string? bankName = null;
    using var reader = new StreamReader(request.Body);
    string body = await reader.ReadToEndAsync();
    if (!string.IsNullOrWhiteSpace(body))
    {
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
                foreach (var property in doc.RootElement.EnumerateObject())
                    if (property.NameEquals("queryText") || property.Name.Equals("queryText", StringComparison.OrdinalIgnoreCase))
                        bankName = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : null;
        }
        catch (JsonException) { }
    }
    bankName ??= request.Query["BankName"].ToString();
    string code = bankCodes.TryGetValue(bankName.Trim(), out var found) ? found : "";
    return Results.Json(code);
});

// 5. BOB and AXIS lien APIs (amounts in paise).
app.MapPost("/bob/lien", async (HttpRequest request) => await LienApi("BOB", request));
app.MapPost("/axis/lien", async (HttpRequest request) => await LienApi("AXIS", request));

app.Run();

async Task<IResult> LienApi(string bank, HttpRequest request)
{
    var invalid = new LienApiReply("012", "Invalid request", "");
    if (!request.HasFormContentType) return Results.Json(invalid, plainJson);
    var form = await request.ReadFormAsync();
    string account = form["AccountNo"].ToString().Trim();
    string requestType = form["RequestType"].ToString().Trim();
    if (account == "" || requestType is not ("2" or "3")
        || !TryParseAmount(form["Amount"].ToString(), out var paise) || paise <= 0)
        return Results.Json(invalid, plainJson);

    var key = (bank, account);
    if (requestType == "2")
        lienApiLiens.Hold(key, paise);
    else if (!lienApiLiens.TryRelease(key, paise))
        return Results.Json(new LienApiReply("051", "Release amount exceeds the lien on the account", ""), plainJson);
    return Results.Json(new LienApiReply("000", "Success", bank + RandomDigits(12)), plainJson);
}

static string Enc(string text) => WebUtility.HtmlEncode(text);

static bool TryParseAmount(string? text, out decimal amount) =>
    decimal.TryParse(text?.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out amount);

static string FormatAmount(decimal amount) => amount.ToString("0.##########", CultureInfo.InvariantCulture);

static string RandomDigits(int count)
{
    var digits = new StringBuilder(count);
    digits.Append((char)('1' + RandomNumberGenerator.GetInt32(9)));
    while (digits.Length < count) digits.Append((char)('0' + RandomNumberGenerator.GetInt32(10)));
    return digits.ToString();
}

record LienApiReply(string ResponseCode, string ResponseDesc, string TxnRefNo);

/// <summary>In-memory liens per (bank, account).</summary>
class LienBook
{
    private readonly Dictionary<(string Bank, string Account), decimal> liens = new();
    private readonly object sync = new();

    public decimal Get((string, string) key)
    {
        lock (sync) return liens.TryGetValue(key, out var lien) ? lien : 0m;
    }

    public void Hold((string, string) key, decimal amount)
    {
        lock (sync) liens[key] = (liens.TryGetValue(key, out var lien) ? lien : 0m) + amount;
    }

    /// <summary>Subtracts the amount; refuses (returns false, lien unchanged) when it exceeds the lien.</summary>
    public bool TryRelease((string, string) key, decimal amount)
    {
        lock (sync)
        {
            decimal lien = liens.TryGetValue(key, out var current) ? current : 0m;
            if (amount > lien) return false;
            liens[key] = lien - amount;
            return true;
        }
    }
}

/// <summary>6. RMS stand-in: answers fund-view requests (message code 30180) dropped as *.msg files in RMS_QUEUE_PATH.</summary>
class RmsQueueWorker(ILogger<RmsQueueWorker> logger) : BackgroundService
{
    private const short FundViewMessageCode = 30180;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        string? queuePath = Environment.GetEnvironmentVariable("RMS_QUEUE_PATH");
        string? connectionString = Environment.GetEnvironmentVariable("PG_CONN");
        if (string.IsNullOrWhiteSpace(queuePath))
        {
            logger.LogWarning("RMS_QUEUE_PATH is not set; the RMS stand-in is off.");
            return;
        }
        Directory.CreateDirectory(queuePath);
        await using var dataSource = string.IsNullOrWhiteSpace(connectionString) ? null : NpgsqlDataSource.Create(connectionString);
        logger.LogInformation("RMS stand-in watching {Path}", queuePath);

        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(200));
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            string[] files;
            try
            {
                Directory.CreateDirectory(queuePath);
                files = Directory.GetFiles(queuePath, "*.msg");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot list {Path}", queuePath);
                continue;
            }
            foreach (string file in files.Order(StringComparer.Ordinal))
            {
                try
                {
                    // Leave a file that is still being written for the next round.
                    if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < TimeSpan.FromMilliseconds(100)) continue;
                    await HandleMessageAsync(File.ReadAllBytes(file), dataSource, stoppingToken);
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    Console.WriteLine($"RMS stand-in: failed to handle {file}: {ex.Message}");
                }
                try { File.Delete(file); }
                catch (Exception ex) { Console.WriteLine($"RMS stand-in: cannot delete {file}: {ex.Message}"); }
            }
        }
    }

    private async Task HandleMessageAsync(byte[] message, NpgsqlDataSource? dataSource, CancellationToken cancel)
    {
        if (message.Length < 9 || BinaryPrimitives.ReadInt16LittleEndian(message.AsSpan(7, 2)) != FundViewMessageCode)
            return; // not a fund-view request: ignored
        if (message.Length < 72)
            throw new InvalidDataException($"fund-view message too short ({message.Length} bytes)");

        string userId = Encoding.ASCII.GetString(message, 30, 16).Trim('\0', ' ');
        string groupId = Encoding.ASCII.GetString(message, 52, 16).Trim('\0', ' ');
        string requestId = Encoding.ASCII.GetString(message, 72, message.Length - 72).Trim('\0', ' ');
        if (dataSource == null) throw new InvalidOperationException("PG_CONN is not set");

        await using var command = dataSource.CreateCommand("SELECT stp_RMSMarkRequestProcessed(@reqId, @userId, @groupId)");
        command.Parameters.AddWithValue("reqId", requestId);
        command.Parameters.AddWithValue("userId", userId);
        command.Parameters.AddWithValue("groupId", groupId);
        await command.ExecuteNonQueryAsync(cancel);
        logger.LogInformation("RMS stand-in: fund-view request {RequestId} for {UserId}/{GroupId} marked processed", requestId, userId, groupId);
    }
}
