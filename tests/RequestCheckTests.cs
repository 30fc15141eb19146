/*
 * Checks that invalid requests are refused with a script alert and no bank form, and that such a
 * refusal writes no tblBankRequest row. Further tests cover a repeated request without a session
 * id, a failing periodicity insert, and choosing the account from a hashed reference.
 */
using Xunit;

namespace PaymentGateway.Tests;

public class RequestCheckTests
{
    [Theory]
    [InlineData("UserID", "", "Your session is expired")]
    [InlineData("Id", "SESS-EXPIRED", "Invalid Session")]
    [InlineData("BankAcctNo", "11112222333344", "Invalid Bank Account Number")]
    [InlineData("ProductId", "5", "Please map atleast one periodicity for the selected Exchange")]
    public async Task RefusedRequests_RecordNoBankRequest(string field, string value, string message)
    {
        long before = Gateway.BankRequests();
        // With overrides the single field named by the data row and keeps the rest of a valid
        // payment.
        string html = await Gateway.Send(Gateway.Payment("HDFC", 1000).With(field, value));
        Assert.Contains("alert('" + message + "')", html);
        Assert.DoesNotContain("BankForm", html);
        Assert.Equal(before, Gateway.BankRequests());
    }

    [Fact]
    public async Task NoSessionId_RefusedAgainInTheSameSession()
    {
        // A new HttpClient keeps cookies by default, unlike the shared client, so the second call
        // runs in the same server session.
        using var browser = new HttpClient();
        // Id is removed from the request entirely rather than left empty.
        string url = Gateway.Page + "?" + Gateway.Query(Gateway.Payment("HDFC", 1000).With("Id", null));
        Assert.Contains("alert('Invalid Session')", await browser.GetStringAsync(url));
        Assert.Contains("alert('Invalid Session')", await browser.GetStringAsync(url));
    }

    [Fact]
    public async Task FailedPeriodicityInsert_StopsTheRequest()
    {
        long before = Gateway.BankRequests();
        // NOT VALID adds the check without testing existing rows. Only new inserts with
        // periodicity id 1 then fail.
        Gateway.Scalar("alter table tblAdminPeriodicityDetails add constraint no_first check (nPGPeriodicityId <> 1) not valid");
        try
        {
            Assert.Equal("Location: /PaymentGateway/Error.aspx", await Gateway.Send(Gateway.Payment("HDFC", 1000)));
        }
        finally
        {
            // The constraint is dropped in finally so that later payments can insert again.
            Gateway.Scalar("alter table tblAdminPeriodicityDetails drop constraint no_first");
        }
        Assert.Equal(before, Gateway.BankRequests());
    }

    [Fact]
    public async Task RefPicksTheAccountAndLiveSessionPasses()
    {
        // BankAcctNo is removed. Ref is the uppercase hex MD5 of the account, and the form must
        // name that account. Id matches the default user's live session.
        var request = Gateway.Payment("HDFC", 1100).With("BankAcctNo", null, "Ref", Gateway.Md5("30200033334444"), "Id", "SESS-LIVE-1001");
        var (_, fields) = Gateway.HandOff(await Gateway.Send(request));
        Assert.Equal("30200033334444", fields["FromAccountNo"]);
    }
}
