/*
 * Tests lien bank ids whose releases depend on the bank's own view of the lien. One bank id posts
 * hold and release forms and is reconciled with the bank before a later release. Two others call a
 * lien service directly and show its answer in a result paragraph. State carries over within each
 * test, so the order of the hold, release and refused calls matters.
 */
using Xunit;

namespace PaymentGateway.Tests;

public class LienBankTests
{
    /// <summary>
    /// Builds a lien request for a fixed account and the default user, with the action in
    /// PNBHoldRelease.
    /// </summary>
    static Dictionary<string, string> Pnb(string action, double amount) =>
        Gateway.Payment("PNBHOLD", amount, "40500077778888").With("PNBHoldRelease", action);

    [Fact]
    public async Task Pnb_ReleaseOnlyWhenTheBanksLienMatchesTheGateway()
    {
        string hold = await Gateway.Send(Pnb("HOLD", 1000));
        var (_, fields) = Gateway.HandOff(hold);
        Assert.Equal(("P", "PNBMEMBER", "ABCDE1234F", "Asha Rao", "PNBSERVER01"),
            (fields["AppId"], fields["MemberLoginId"], fields["UserPANNo"], fields["CustomerName"], fields["ServerName"]));
        // Submitting the hold makes the bank record the same lien as the gateway.
        await Gateway.Submit(hold);

        string release = await Gateway.Send(Pnb("RELEASE", 400));
        Assert.Equal("N", Gateway.HandOff(release).Fields["AppId"]);
        await Gateway.Submit(release);

        await Gateway.Send(Pnb("HOLD", 300)); // recorded, never posted to the bank
        long before = Gateway.BankRequests();
        // The gateway now holds 300 more than the bank does, so the release is refused with a
        // plain message.
        Assert.StartsWith("Request cannot be processed. Kindly contact Administrator/Bank.", await Gateway.Send(Pnb("RELEASE", 100)));
        // The refused release must leave the bank request count unchanged.
        Assert.Equal(before, Gateway.BankRequests());

        // Clears the reconciliation address. The returning clause yields a fixed literal, and the
        // finally block writes that literal back.
        string url = (string)Gateway.Scalar("update tblBank set sReconciliationURL = null where sBankId = 'PNBHOLD' returning 'http://127.0.0.1:5080/pnb/reconcile'");
        try
        {
            // Without a reconciliation address, the release redirects to the error page with the
            // message in ErrStr.
            Assert.Equal("Location: /PaymentGateway/Error.aspx?ErrStr=Kindly configure Reconcilation Url", await Gateway.Send(Pnb("RELEASE", 100)));
        }
        finally
        {
            Gateway.Scalar("update tblBank set sReconciliationURL = @p0 where sBankId = 'PNBHOLD'", url);
        }
    }

    [Theory]
    [InlineData("BOB", "U2002", "60300055556666", "bob")]
    [InlineData("AXISHOLD", "U1001", "50100011112222", "axis")]
    public async Task BobAndAxis_CallTheLienServiceAndShowItsAnswer(string bank, string user, string account, string service)
    {
        // Sends a lien request and then reads the newest bank request row for this bank id as
        // success flag, failure flag, '|' and response code.
        async Task<(string Page, string Recorded)> Send(string action, double amount)
        {
            string page = await Gateway.Send(Gateway.Payment(bank, amount, account, user).With("HoldRelease", action));
            var recorded = Gateway.Scalar("select sSuccessFlag || sFailureFlag || '|' || sResponseCode from tblBankRequest where sBankId = @p0 order by dCreated desc limit 1", bank);
            return (page, recorded.ToString());
        }

        // 'YN|000' means success flag Y, failure flag N and response code 000.
        Assert.Equal(("Your request has been processed successfully.", "YN|000"), await Result(Send("HOLD", 1000)));
        Assert.Equal(("Your request has been processed successfully.", "YN|000"), await Result(Send("RELEASE", 400)));
        // 5000 is refused by the gateway with PG39 before the service is called.
        Assert.StartsWith("PG39:", (await Send("RELEASE", 5000)).Page);

        // The bank's lien is released outside the gateway: the bank refuses the next release.
        object held = Gateway.Scalar("select stp_PGGetTodaysReleaseAmount(@p0, 'G1', @p1, @p2, @p2, '1')", user, bank, long.Parse(DateTime.Now.ToString("yyyyMMdd")));
        using var http = new HttpClient();
        // The held amount is sent multiplied by 100 with request type 3, so the service lifts that
        // lien directly.
        var unlien = new Dictionary<string, string> { ["TxnRefNo"] = "X1", ["AccountNo"] = account, ["Amount"] = (100 * (decimal)held).ToString(), ["RequestType"] = "3" };
        await http.PostAsync("http://127.0.0.1:5080/" + service + "/lien", new FormUrlEncodedContent(unlien));
        // The bank's refusal shows on the page and is stored with flags N and Y and its message as
        // the response code.
        Assert.Equal(("Your request could not be processed: Release amount exceeds the lien on the account", "NY|Release amount exceeds the lien on the account"),
            await Result(Send("RELEASE", 100)));
    }

    /// <summary>
    /// Returns the text of the paragraph with id result, or '' when the page has none, together
    /// with the recorded row.
    /// </summary>
    static async Task<(string, string)> Result(Task<(string Page, string Recorded)> sent)
    {
        var (page, recorded) = await sent;
        return (System.Text.RegularExpressions.Regex.Match(page, "<p id='result'>([^<]*)</p>").Groups[1].Value, recorded);
    }
}
