/*
 * Helpers the tests use to talk to the payment page, the bank endpoints, the PostgreSQL database
 * and the daily log files. Payment gives default request fields and With derives altered copies.
 * Send returns either the body or a 'Location: ' line for a redirect, and HandOff and Submit read
 * or post the bank form found in that body. Parallel test execution is switched off for the
 * assembly, because tests compare row counts and read the newest bank request, token and log line.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaymentGateway.Tests;

/// <summary>Talks to the running site, the stand-ins and the database as the trading site and the user's browser would.</summary>
public static class Gateway
{
    public const string Page = "http://127.0.0.1:8080/PaymentGateway/processsenddata.aspx";
    public const string Db = "Host=127.0.0.1;Port=5432;Database=paymentgateway;Username=pg;Password=pg";
    /// <summary>
    /// One shared client without cookies sends every request without a server session. Automatic
    /// redirects are off, so a 302 reaches Body instead of being followed.
    /// </summary>
    static readonly HttpClient Http = new(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(90) };

    /// <summary>
    /// The invariant culture always writes amounts with a '.', so 2750.5 stays "2750.5". Id is
    /// 'SESS-LIVE-' plus the user id minus its first character, so U1001 gives SESS-LIVE-1001.
    /// </summary>
    public static Dictionary<string, string> Payment(string bank, double amount, string account = "50100011112222", string user = "U1001") => new()
    {
        ["BankID"] = bank, ["AgencyID"] = "AG01", ["BankGroupId"] = "1", ["Amount"] = amount.ToString(System.Globalization.CultureInfo.InvariantCulture),
        ["ProductId"] = "1", ["UserID"] = user, ["UserGroupID"] = "G1", ["Product"] = "NETNET", ["ManagerId"] = "M1", ["ProductName"] = "NSE Cash",
        ["BankAcctNo"] = account, ["Id"] = "SESS-LIVE-" + user.Substring(1),
    };

    /// <summary>
    /// Returns a changed copy and leaves the argument untouched. Pairs alternate key and value and
    /// so need an even count. A null value removes the key: With("A", null, "B", "2") drops A and
    /// sets B.
    /// </summary>
    public static Dictionary<string, string> With(this Dictionary<string, string> fields, params string[] pairs)
    {
        var copy = new Dictionary<string, string>(fields);
        for (int i = 0; i < pairs.Length; i += 2)
            if (pairs[i + 1] == null) copy.Remove(pairs[i]); else copy[pairs[i]] = pairs[i + 1];
        return copy;
    }

    /// <summary>
    /// Both keys and values are percent-escaped with Uri.EscapeDataString before being joined with
    /// '&amp;'.
    /// </summary>
    public static string Query(Dictionary<string, string> fields) =>
        string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));

    public static Task<HttpResponseMessage> Get(string query) => Http.GetAsync(Page + "?" + query);

    /// <summary>
    /// Sends a GET with the fields in the query string by default; with post set, they go as a
    /// URL-encoded form body instead.
    /// </summary>
    public static async Task<string> Send(Dictionary<string, string> fields, bool post = false)
    {
        var response = post ? await Http.PostAsync(Page, new FormUrlEncodedContent(fields)) : await Get(Query(fields));
        return await Body(response);
    }

    /// <summary>
    /// Only 302 Found becomes 'Location: ' plus the header value. Any other status, including error
    /// codes, yields the body text.
    /// </summary>
    public static async Task<string> Body(HttpResponseMessage response) =>
        response.StatusCode == HttpStatusCode.Found ? "Location: " + response.Headers.Location : await response.Content.ReadAsStringAsync();

    /// <summary>The hand-off's form: its address and fields.</summary>
    public static (string Action, Dictionary<string, string> Fields) HandOff(string html)
    {
        // The pattern needs the exact single-quoted layout with the form named BankForm.
        // Singleline lets the lazy group span lines up to the first closing form tag.
        var form = Regex.Match(html, "<form name='BankForm' method='post' action='([^']*)'>(.*?)</form>", RegexOptions.Singleline);
        Assert.True(form.Success, "no hand-off in: " + html);
        // Names and values are HTML-decoded. A repeated field name would make ToDictionary throw.
        var fields = Regex.Matches(form.Groups[2].Value, "name='([^']*)' value='([^']*)'")
            .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
        return (WebUtility.HtmlDecode(form.Groups[1].Value), fields);
    }

    /// <summary>Does what the hand-off's script does: posts its form to the bank.</summary>
    public static async Task<string> Submit(string html)
    {
        var (action, fields) = HandOff(html);
        // Posts the parsed form with the shared client, which does not follow a redirect from the
        // bank endpoint.
        return await (await Http.PostAsync(action, new FormUrlEncodedContent(fields))).Content.ReadAsStringAsync();
    }

    public static object Scalar(string sql, params object[] args)
    {
        // Opens a new connection for each call and disposes it when the call returns.
        using var conn = new NpgsqlConnection(Db);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        // Arguments are bound by position to @p0, @p1 and so on.
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
        // Returns the first column of the first row: null when there is no row, and DBNull for a
        // SQL null.
        return cmd.ExecuteScalar();
    }

    /// <summary>Sets the client's funds in ODIN: the funds view's amount (periodicity 1) and the amount for allocation/withdrawal.</summary>
    public static void Funds(string user, decimal amount) => Scalar("update tblODINFundsView set nAmount = @p1 where sUserId = @p0 and nPeriodicity = 1; "
        + "update tblODINStockWatch set nTrading = @p1 where sUserId = @p0 and sDescription = 'For Allocation/Withdrawal'", user, amount);

    /// <summary>Today's log of a module (PG, Request) in var/log.</summary>
    public static string Log(string module) =>
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../var/log", module + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));

    /// <summary>
    /// count(*) is a bigint, so the scalar unboxes as long.
    /// </summary>
    public static long BankRequests() => (long)Scalar("select count(*) from tblBankRequest");

    /// <summary>
    /// Gives the uppercase hex MD5 of the text's ASCII bytes.
    /// </summary>
    public static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text)));

    /// <summary>Triple DES as the trading site encrypts (key: MD5 of the key text, ECB, PKCS7), Base64.</summary>
    public static string Tdes(string text, string key)
    {
        using var tdes = TripleDES.Create();
        byte[] md5 = MD5.HashData(Encoding.UTF8.GetBytes(key));
        // The 16-byte MD5 digest is followed by its own first 8 bytes, making the 24-byte key K1,
        // K2, K1.
        tdes.Key = [.. md5, .. md5[..8]];
        return Convert.ToBase64String(tdes.EncryptEcb(Encoding.UTF8.GetBytes(text), PaddingMode.PKCS7));
    }
}
