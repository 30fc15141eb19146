/*
 * Pays by net banking through the page and checks everything a successful request leaves behind.
 * PayAndCheck sends a request and verifies the form, the periodicity, allocation and bank request
 * rows, and the request log. It then submits the form and checks that the bank page echoes the
 * bank, reference, amount and account.
 */
using Xunit;

namespace PaymentGateway.Tests;

public class NetBankingTests
{
    async Task<string> PayAndCheck(Dictionary<string, string> request, bool post, string bank, double amount, string account)
    {
        string html = await Gateway.Send(request, post);
        var (action, fields) = Gateway.HandOff(html);
        string reference = fields["TransactionRefNo"];
        Assert.Equal("http://127.0.0.1:5080/bank/pay", action);
        Assert.False(fields.ContainsKey("MemberPassword"));
        // Each reference is expected to get exactly two periodicity rows.
        Assert.Equal(2L, Gateway.Scalar("select count(*) from tblAdminPeriodicityDetails where sTransactionRefNo = @p0", reference));
        Assert.Equal((decimal)amount, Gateway.Scalar("select nAmount from tblFundsAllocation where sTransactionRefNo = @p0", reference));
        // The stored row joins account, bank id, product id 1, manager version 10.5 and the
        // amount.
        Assert.Equal(account + "|" + bank + "|1|10.5|" + amount,
            Gateway.Scalar("select sFromAccountNo || '|' || sBankId || '|' || sProductId || '|' || sManagerVersion || '|' || nAmount from tblBankRequest where sTransactionRefNo = @p0", reference));
        Assert.Contains("TransactionRefNo=" + reference, Gateway.Log("Request"));

        string bankPage = await Gateway.Submit(html);
        Assert.Contains("Bank: " + bank, bankPage);
        Assert.Contains("Reference number: " + reference, bankPage);
        Assert.Contains("Amount: " + amount, bankPage);
        Assert.Contains("Account: " + account, bankPage);
        return reference;
    }

    [Fact]
    public async Task PayByNetBanking_QueryStringAndFormPost()
    {
        string first = await PayAndCheck(Gateway.Payment("HDFC", 1500), false, "HDFC", 1500, "50100011112222");
        string second = await PayAndCheck(Gateway.Payment("SBI", 2750.5, "30200033334444"), true, "SBI", 2750.5, "30200033334444");
        // References are numeric and consecutive: two payments in a row get n and n+1.
        Assert.Equal(long.Parse(first) + 1, long.Parse(second));
    }

    [Fact]
    public async Task EncodedRequests_Base64AndTripleDes()
    {
        string query = Gateway.Query(Gateway.Payment("HDFC", 1234));
        // Mode 1 carries the whole query string as Base64 of its ASCII bytes in enct.
        string base64 = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(query));
        await PayAndCheck(new() { ["enct"] = base64, ["Mode"] = "1" }, false, "HDFC", 1234, "50100011112222");
        // Mode 2 carries the query with 1234 replaced by 4321, Triple DES encrypted with
        // Gateway.Tdes. The second payment therefore expects the amount 4321.
        string tdes = Gateway.Tdes(query.Replace("1234", "4321"), "WaveApiKey2026");
        await PayAndCheck(new() { ["enct"] = tdes, ["Mode"] = "2" }, false, "HDFC", 4321, "50100011112222");
    }
}
