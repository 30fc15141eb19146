/*
 * Sends aggregator, UPI and wallet payments through the payment page and checks three things: the
 * bank hand-off form, the rows written for the request, and the request log. Each test builds a
 * payment with Request, sends it, and parses the returned form with Gateway.HandOff. The
 * TransactionRefNo field of that form then keys every database query. Column reads one
 * tblBankRequest column for that reference, so each database check depends on the form carrying
 * the reference.
 */
using System.Text.Json;
using Xunit;

namespace PaymentGateway.Tests;

public class AggregatorTests
{
    /// <summary>
    /// Starts from a 1500 payment and applies '&amp;'-separated pairs, each split only at its first
    /// '=', so a value may itself hold '='. For example "A=1&amp;B=x=y" becomes With("A", "1", "B",
    /// "x=y"). An empty string yields no pairs because empty entries are dropped.
    /// </summary>
    static Dictionary<string, string> Request(string bank, string pairs) =>
        Gateway.Payment(bank, 1500).With(pairs.Split('&', StringSplitOptions.RemoveEmptyEntries).SelectMany(p => p.Split('=', 2)).ToArray());

    static string Column(string column, string reference) =>
        Convert.ToString(Gateway.Scalar($"select coalesce({column}, '') from tblBankRequest where sTransactionRefNo = @p0", reference));

    [Theory]
    [InlineData("ATOMPG", "MappedBankId=1001", "bankid", "1001")]
    [InlineData("ATOMPGDC", "BlockThirdParty=0", "mdd", "DC")]
    public async Task Atom_AsksTokenAndHandsItOn(string bank, string pairs, string field, string value)
    {
        // The raw page is kept because it is submitted again later, after the token checks.
        string html = await Gateway.Send(Request(bank, pairs));
        var (action, fields) = Gateway.HandOff(html);
        string reference = fields["TransactionRefNo"];
        // Reads back the last token request the gateway made to the bank endpoint. This relies on
        // no other token request arriving in between, which holds because test parallelisation is
        // off for the assembly.
        var token = JsonSerializer.Deserialize<Dictionary<string, string>>(await new HttpClient().GetStringAsync("http://127.0.0.1:5080/atom/last"))!;
        // The last element checks the field named by the data row, so each bank id in the data
        // rows proves its own extra field alongside the common ones.
        Assert.Equal(("ATOMLOGIN", "atompass", "NSE", "1500", reference, "VTEwMDE=", value),
            (token["login"], token["pass"], token["prodid"], token["amt"], token["txnid"], token["clientcode"], token[field]));
        // The form's token must equal the one stored for this reference with the success status
        // code.
        Assert.Equal(fields["Token"], Gateway.Scalar("select sToken from tblPGATOMResponse where sTransactionRefNo = @p0 and sStatusCode = 'OTS0000'", reference));
        Assert.False(fields.ContainsKey("MemberPassword"));
        Assert.True(fields.ContainsKey("Signature"));
        // Takes the newest log line for this reference. The trailing '|' stops a reference that is
        // a prefix of a longer one from matching.
        string logged = Gateway.Log("Request").Split('\n').Last(l => l.Contains("TransactionRefNo=" + reference + "|"));
        Assert.Contains("|ATOMRequestHASHKey=****|ATOMResponseHASHKey=****|", logged);
        Assert.Equal(bank, Column("sBankId", reference));

        // Posting the genuine form gets a page showing the reference.
        Assert.Contains($"<p>Reference number: {reference}</p>", await Gateway.Submit(html));
        // Prefixing '0' changes only the token and keeps every other field, so the 403 shows that
        // the receiving end checks the token.
        var forged = await new HttpClient().PostAsync(action, new FormUrlEncodedContent(fields.With("Token", "0" + fields["Token"])));
        Assert.Equal(System.Net.HttpStatusCode.Forbidden, forged.StatusCode);
    }

    [Theory]
    [InlineData("ATOMPG")]
    [InlineData("BILL")]
    public async Task MarketSegmentGivesAggregatorProduct(string bank)
    {
        // Sends product id 101 with mapped bank id 1001 and expects the same product and
        // aggregator product id for both bank ids in the data rows.
        var (_, fields) = Gateway.HandOff(await Gateway.Send(Request(bank, "ProductId=101&MappedBankId=1001")));
        Assert.Equal(("NSE", "1"), (fields["Product"], fields["AggregatorProductId"]));
        // The aggregator product id must also be stored with the request, not only placed in the
        // form.
        Assert.Equal("1", Column("sAggregatorProductId", fields["TransactionRefNo"]));
    }

    [Theory]
    [InlineData("UPIATOM", "UPIID=asha@upi", "UPIID=asha@upi&MemberLoginId=UPIATOMMID")]
    [InlineData("UPIHDFC", "UPIID=asha@upi&Product=WAVE", "MerchantVPA=broker@hdfcbank&UserMobileNo=9876543210&UserEmail=asha@example.com")]
    [InlineData("UPIHDFC", "UPIID=asha@upi&UPI_Intent=Y", "UPIIntent=Y&MerchantKey=UPIHDFCMID")]
    [InlineData("UPIPAYTM", "UPIID=asha@upi", "MemberLoginId=PAYTMMID&BankAccNo=50100011112222")]
    [InlineData("PAYTM", "BankCode=HDFC", "BankCode=HDFC")]
    [InlineData("UPIPAYU", "UPIID=asha@upi", "BankIFSC=HDFC0000001&CustomerName=Asha Rao")]
    [InlineData("PAYU", "BankCode=HDFC", "BankCode=HDFC&BankIFSC=HDFC0000001&CustomerName=Asha Rao&UserEmail=asha@example.com&UserMobileNo=9876543210")]
    public async Task UpiAndWallets_HandOnWithMerchantDetails(string bank, string pairs, string expected)
    {
        var request = Request(bank, pairs);
        var (action, fields) = Gateway.HandOff(await Gateway.Send(request));
        string reference = fields["TransactionRefNo"];
        // Builds the expected reference prefix in SQL from the mapping row for the request's
        // Product: 'PG', then the member id, then the product value.
        string prefix = (string)Gateway.Scalar("select 'PG' || sMemberID || sProductValue from tblUPIApplicationMapping where sProduct = @p0", request["Product"]);
        // The reference must be that prefix followed by exactly twelve digits.
        Assert.Matches("^" + prefix + @"\d{12}$", reference);
        Assert.Equal("http://127.0.0.1:5080/bank/pay", action);
        Assert.StartsWith("http://127.0.0.1:8080/PaymentGateway/Response", fields["ReturnURL"]);
        Assert.False(fields.ContainsKey("MemberPassword"));
        // Each expected 'key=value' pair is split at its first '=' and compared with the form
        // field of that name.
        foreach (var pair in expected.Split('&').Select(p => p.Split('=', 2)))
            Assert.Equal(pair[1], fields[pair[0]]);
        Assert.Equal(bank, Column("sBankId", reference));
    }

    [Theory]
    [InlineData("RAZORPAY", "50100011112222", "", "HDFC", "HDFC0000001")]
    [InlineData("UPIRAZORPAY", "30200033334444", "UPIID=asha@upi", "SBIN", "SBIN0000002")]
    [InlineData("UPIRAZORPAY", "50100011112222", "UPIID=asha@upi&UPI_Intent=Y&Amount=299.35", "HDFC", "HDFC0000001")]
    public async Task Razorpay_CreatesOrderAndRecordsIt(string bank, string account, string pairs, string code, string ifsc)
    {
        // The account number chosen in each data row decides which bank code and IFSC the form is
        // expected to carry.
        var request = Request(bank, pairs).With("BankAcctNo", account);
        var (_, fields) = Gateway.HandOff(await Gateway.Send(request));
        string reference = fields["TransactionRefNo"];
        // An order is created for the payment, and its id must start with "order_" and be stored
        // against the reference.
        Assert.StartsWith("order_", fields["UPIOrderID"]);
        Assert.Equal(fields["UPIOrderID"], Column("sUPIOrderID", reference));
        Assert.Equal((code, ifsc, "rzp_test_key"), (fields["BankCode"], fields["BankIFSC"], fields["MemberLoginId"]));
        // MerchantKey appears only for intent requests. GetValueOrDefault returns null when the
        // field is absent, which matches the null expected otherwise.
        Assert.Equal(request.ContainsKey("UPI_Intent") ? "rzp_test_key" : null, fields.GetValueOrDefault("MerchantKey"));
        // The log states the amount in hundredths, formatted with no decimals. For example 1500
        // gives 150000 and 299.35 gives 29935.
        Assert.Contains($"Amount- {decimal.Parse(request["Amount"]) * 100:0}-Currency-INR-TransactionRefNo-{reference} strBankCode={code}", Gateway.Log("PG"));
    }

    [Theory]
    [InlineData("ATOMPGDC", "ProductId=101", "Error.htm")]
    [InlineData("PAYTM", "", "Error.aspx")]
    [InlineData("UPIATOM", "UPIID=asha@upi&Product=ODIN", "Error.htm")]
    public async Task MissingMerchantCodeOrMapping_GoesToErrorPage(string bank, string pairs, string page) =>
        Assert.Equal("Location: /PaymentGateway/" + page, await Gateway.Send(Request(bank, pairs)));

    [Fact]
    public async Task UpiWithoutProduct_GoesToErrorPageAndRecordsNothing()
    {
        long before = Gateway.BankRequests();
        // A null value makes With remove Product altogether; the request must then redirect to the
        // error page.
        Assert.Equal("Location: /PaymentGateway/Error.htm", await Gateway.Send(Request("UPIHDFC", "UPIID=asha@upi").With("Product", null)));
        // An equal row count shows the refused request wrote no tblBankRequest row.
        Assert.Equal(before, Gateway.BankRequests());
    }

    [Fact]
    public async Task Razorpay_UnknownBankCreatesNoOrder()
    {
        // This account number is expected to match no bank, so the payment is handed off without
        // creating an order.
        var (_, fields) = Gateway.HandOff(await Gateway.Send(Request("RAZORPAY", "").With("BankAcctNo", "99900011110000")));
        Assert.False(fields.ContainsKey("UPIOrderID"));
        // The stored order id reads as '' because Column maps a null column to the empty string.
        Assert.Equal("", Column("sUPIOrderID", fields["TransactionRefNo"]));
    }
}
