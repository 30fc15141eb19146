/*
 * Checks the bank-specific fields that the payment page adds to the hand-off form for particular
 * bank ids, and that each field is also stored with the request. Pay sends a 1500 payment with
 * extra field pairs, parses the form and asserts that the stored bank id matches. It returns the
 * page, the fields and the reference that the local Column then reads by.
 */
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace PaymentGateway.Tests;

/// <summary>What the page adds to a plain payment for particular banks.</summary>
public class BankDetailsTests
{
    /// <summary>
    /// Extra pairs go through With, so a null value removes that field from the request.
    /// </summary>
    static async Task<(string Html, Dictionary<string, string> Fields, string Ref)> Pay(string bank, params string[] with)
    {
        string html = await Gateway.Send(Gateway.Payment(bank, 1500).With(with));
        var fields = Gateway.HandOff(html).Fields;
        Assert.Equal(bank, Column("sBankId", fields["TransactionRefNo"]));
        return (html, fields, fields["TransactionRefNo"]);
    }

    /// <summary>
    /// Returns the raw scalar rather than a coalesced string, so a SQL null arrives as DBNull and
    /// would not equal "".
    /// </summary>
    static object Column(string column, string reference) =>
        Gateway.Scalar($"select {column} from tblBankRequest where sTransactionRefNo = @p0", reference);

    [Fact]
    public async Task Indian_ChecksumSentAndStored()
    {
        var (_, f, reference) = await Pay("INDIAN");
        // The checksum input joins agency, currency, amount, a '0', the reference, the form's
        // DateTime and the return address, in that order.
        string data = "AG01" + "INR" + "1500" + "0" + reference + f["DateTime"] + "http://127.0.0.1:8080/PaymentGateway/ResponseINDIAN.aspx";
        int sum = 0;
        // Each character code is weighted by its 1-based position. For example "AB" gives 65*1 +
        // 66*2 = 197.
        for (int i = 0; i < data.Length; i++) sum += data[i] * (i + 1);
        Assert.Equal(sum.ToString(), f["CheckSum"]);
        Assert.Equal(f["CheckSum"], Column("sCheckSum", reference));
    }

    [Fact]
    public async Task Iob_MerchantFromRowAndTokenRecorded()
    {
        var (html, f, reference) = await Pay("IOB");
        Assert.Equal(("IOBMERCHANT1", "Demo Broker", "http://127.0.0.1:8080/PaymentGateway/ResponseIOB.aspx"), (f["AgencyId"], f["SubMerchantId"], f["ReturnURL"]));
        // The token is the uppercase hex SHA-256 of merchant|reference|amount, with the amount
        // written to two decimals.
        string token = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("IOBMERCHANT1|" + reference + "|1500.00")));
        Assert.Equal(token, f["IOBTokenId"]);
        Assert.Equal(token, Column("sIOBTokenId", reference));
        // The bank page echoes the token it received in its field table.
        Assert.Contains("<td>IOBTokenId</td><td>" + token + "</td>", await Gateway.Submit(html));
    }

    [Fact]
    public async Task Citi_TraceNumberForTheReference()
    {
        var (_, f, reference) = await Pay("CITI");
        // The trace number is three capital letters followed by three digits, and it is stored per
        // reference in its own table.
        Assert.Matches("^[A-Z]{3}[0-9]{3}$", f["PGTraceNo"]);
        Assert.Equal(f["PGTraceNo"], Gateway.Scalar("select sPGTraceNo from tblCITITrace where sTransactionRefNo = @p0", reference));
    }

    [Fact]
    public async Task HdfcEpi_SignedWithMappedKeyNotCarryingIt()
    {
        var (html, f, reference) = await Pay("HDFCEPI");
        // The signing key comes from the merchant row for product 1 and must not appear anywhere
        // in the page.
        string key = (string)Gateway.Scalar("select sMemberLoginId from tblBankMerchant where sBankId = 'HDFCEPI' and sProductId = '1'");
        Assert.DoesNotContain(key, html);
        // The signed data is every field value except Signature, joined by '|' in the dictionary's
        // enumeration order.
        string data = string.Join("|", f.Where(x => x.Key != "Signature").Select(x => x.Value));
        Assert.Equal(Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data))), f["Signature"]);
        Assert.Equal("1", Column("sProductId", reference));
    }

    [Fact]
    public async Task UcoHoldSync_DpIdFromOdin_UserWithoutOneStillSent()
    {
        var (_, f, reference) = await Pay("UCOHOLDSYNC");
        Assert.Equal("1203320000012345", f["DPId"]);
        // The second payment uses another user and account. Only the first payment gets a DPId,
        // yet both are still handed off.
        var (_, g, other) = await Pay("UCOHOLDSYNC", "UserID", "U2002", "BankAcctNo", "70100099990000");
        Assert.False(g.ContainsKey("DPId"));
        Assert.Equal("70100099990000", g["FromAccountNo"]);
        // Both customer ids are stored, so the two readings joined by a space give 'U1001 U2002'.
        Assert.Equal("U1001 U2002", Column("sFromCustId", reference) + " " + Column("sFromCustId", other));
    }

    [Theory]
    [InlineData("FED", "ProductId", "3", null)]
    [InlineData("PNBDIRECT", "ProductId", "3", null)]
    [InlineData("TMB", "FromCustomerId", "50100011112222", null)]
    [InlineData("BILL", "Product", "NSE", "MB77")]
    [InlineData("TECHVIEW1", "Product", "NSEFO", "MB78")]
    public async Task OtherBanks_CarryTheirDetails(string bank, string field, string value, string mappedBankId)
    {
        // Every case sends product id 3 and MappedBankId. A null mapped id from the data row
        // removes that field through With, and the bank reference must then be stored as ''.
        var (_, f, reference) = await Pay(bank, "ProductId", "3", "MappedBankId", mappedBankId);
        Assert.Equal(value, f[field]);
        Assert.Equal(mappedBankId ?? "", Column("sBankReference", reference));
    }
}
