/*
 * Tests hold and release requests for lien bank ids. Each request is a default payment with an
 * action field, a customer id and today's expiry date. When a form comes back it can be submitted
 * so the bank page reports the lien. Releases must pass funds checks first: tests set a user's
 * funds with Gateway.Funds, and refused requests answer with a script alert carrying a PG code and
 * add no tblBankRequest row. State such as earlier holds and withdrawals for the same user and
 * bank carries over between requests.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace PaymentGateway.Tests;

public class HoldReleaseTests
{
    static Dictionary<string, string> Lien(string bank, string action, double amount, string user, string account)
    {
        // One bank id reads the action from its own field name; every other bank id uses
        // HoldRelease.
        var request = Gateway.Payment(bank, amount, account, user).With(bank == "INGHOLD" ? "INGHoldRelease" : "HoldRelease", action);
        // The expiry date is today in dd/MM/yyyy, which is the format the stored row is compared
        // against.
        return request.With("AccCustid", "CUST9", "ExpiryDate", DateTime.Now.ToString("dd/MM/yyyy"));
    }

    /// <summary>
    /// Reads the first number after 'Lien: ' on the bank page. With no match, Parse gets an empty
    /// string and throws.
    /// </summary>
    static double LienShown(string bankPage) => double.Parse(Regex.Match(bankPage, @"Lien: ([\d.]+)").Groups[1].Value);

    [Theory]
    [InlineData("OBCHOLD"), InlineData("CBIHOLD"), InlineData("SIBHOLD"), InlineData("INDIANHOLD"), InlineData("UBIHOLD"),
     InlineData("BOMHOLD"), InlineData("ANDHRA"), InlineData("HDFCS2S"), InlineData("INGHOLD")]
    public async Task Hold_IsRecordedAndMarkedAtTheBank(string bank)
    {
        string html = await Gateway.Send(Lien(bank, "HOLD", 1000, "U2002", "60300055556666"));
        var (_, fields) = Gateway.HandOff(html);
        // A hold is stored with app id P, description HOLD and today's expiry. The row is matched
        // by both reference and bank id.
        Assert.Equal("P|HOLD|" + DateTime.Now.ToString("dd/MM/yyyy"), Gateway.Scalar(
            "select sAppId || '|' || sDescription || '|' || sExpiryDate from tblBankRequest where sTransactionRefNo = @p0 and sBankId = @p1", fields["TransactionRefNo"], bank));
        if (bank == "OBCHOLD") Assert.Equal("OBCSERVER01", fields["ServerName"]);
        if (bank == "HDFCS2S")
            Assert.Equal(("S2S", "106", "CUST9", 9), (fields["InterfaceType"], fields["AgencyId"], fields["AccountCustId"], fields["TransactionRefNo"].Length));
        string bankPage = await Gateway.Submit(html);
        Assert.Contains("<td>Description</td><td>HOLD</td>", bankPage);
        // The check uses >= because earlier holds on the same account add to the lien the bank
        // shows.
        Assert.True(LienShown(bankPage) >= 1000);
    }

    [Theory]
    [InlineData("OBCHOLD", "U1001"), InlineData("CBIHOLD", "U1001"), InlineData("SIBHOLD", "U2002"), InlineData("INDIANHOLD", "U1001"),
     InlineData("UBIHOLD", "U2002"), InlineData("HDFCS2S", "U1001"), InlineData("INGHOLD", "U1001")]
    public async Task Release_PassesTheFundsChecksThenIsSent(string bank, string user)
    {
        string account = user == "U1001" ? "30200033334444" : "70100099990000";
        // Funds are set to 3000 before the hold, so the release checks below start from a known
        // amount.
        Gateway.Funds(user, 3000);
        string hold = await Gateway.Send(Lien(bank, "HOLD", 1000, user, account));
        // The lien before the release is kept so the drop caused by the release can be measured.
        double lien = LienShown(await Gateway.Submit(hold));

        string release = await Gateway.Send(Lien(bank, "RELEASE", 400, user, account));
        var (_, fields) = Gateway.HandOff(release);
        // A release is marked with app id N and description RELEASE.
        Assert.Equal(("N", "RELEASE"), (fields["AppId"], fields["Description"]));
        // The release is recorded as a withdrawal of -400 for its reference.
        Assert.Equal(-400m, Gateway.Scalar("select nAmount from tblFundWithdrawal where sTransactionRefNo = @p0", fields["TransactionRefNo"]));
        // For one bank id the release carries the hold's reference in INBRefNo.
        if (bank == "CBIHOLD") Assert.Equal(Gateway.HandOff(hold).Fields["TransactionRefNo"], fields["INBRefNo"]);
        // The lien the bank shows falls by exactly the 400 released.
        Assert.Equal(lien - 400, LienShown(await Gateway.Submit(release)));

        long before = Gateway.BankRequests();
        // the release took its 400 off the client's funds: 2601 is over what is left of 3000
        Assert.Contains("alert('PG39:", await Gateway.Send(Lien(bank, "RELEASE", 2601, user, account)));
        // 1999 fits within the 2600 of funds left, yet this release is still refused, this time
        // with PG40.
        Assert.Contains("alert('PG40:", await Gateway.Send(Lien(bank, "RELEASE", 1999, user, account)));
        // Neither refusal adds a bank request row.
        Assert.Equal(before, Gateway.BankRequests());
    }

    [Fact]
    public async Task IpoRelease_TakesItsAmountOffTheIpoFunds()
    {
        // Product id 7 turns these lien requests into IPO requests for a fixed user and account.
        Dictionary<string, string> Ipo(string action, double amount) => Lien("OBCHOLD", action, amount, "U1001", "50100011112222").With("ProductId", "7");
        // Sets the user's IPO funds to 1000 directly in the funds table.
        Gateway.Scalar("update tblODINStockWatch set nIPO = 1000 where sUserId = 'U1001' and sDescription = 'For Trading'");
        Gateway.HandOff(await Gateway.Send(Ipo("HOLD", 1000)));
        Gateway.HandOff(await Gateway.Send(Ipo("RELEASE", 600)));
        // Hold 1000 and release 600 leave 400 of IPO funds, so a second release of 600 is refused
        // with PG39.
        Assert.Contains("alert('PG39:", await Gateway.Send(Ipo("RELEASE", 600)));
    }

    [Fact]
    public async Task RefusedWithdrawal_IndianJournalAndCbiPendingHold()
    {
        // A negative amount is refused with an alert before any other check.
        Assert.Contains("alert('Invalid Amount')", await Gateway.Send(Lien("OBCHOLD", "RELEASE", -500, "U1001", "50100011112222")));

        await Gateway.Send(Lien("UBIHOLD", "HOLD", 1000, "U3003", "80100012340000"));
        // A release straight after a hold for this user is refused with PG41.
        Assert.Contains("alert('PG41:", await Gateway.Send(Lien("UBIHOLD", "RELEASE", 400, "U3003", "80100012340000")));

        await Gateway.Send(Lien("INDIANHOLD", "HOLD", 1000, "U1001", "50100011112222"));
        await Gateway.Send(Lien("INDIANHOLD", "HOLD", 500, "U1001", "50100011112222"));
        // After holds of 1000 and 500, a release of 800 is refused with PG06.
        Assert.Contains("alert('PG06:", await Gateway.Send(Lien("INDIANHOLD", "RELEASE", 800, "U1001", "50100011112222")));

        Gateway.HandOff(await Gateway.Send(Lien("CBIHOLD", "HOLD", 1000, "U1001", "50100011112222")));
        // A second hold, sent while the first is handed off but never submitted, is refused with
        // PG05.
        Assert.Contains("alert('PG05:", await Gateway.Send(Lien("CBIHOLD", "HOLD", 1000, "U1001", "50100011112222")));
    }

    [Fact]
    public async Task WithdrawalFailingInOdin_LeavesNoneInTheGateway()
    {
        Gateway.Funds("U1001", 3000);
        Gateway.HandOff(await Gateway.Send(Lien("OBCHOLD", "HOLD", 1000, "U1001", "50100011112222")));
        long before = (long)Gateway.Scalar("select count(*) from tblFundWithdrawal");
        // Renaming the stored function makes the release's funds call fail. The finally block
        // renames it back so later tests can use it even if the assertion throws.
        Gateway.Scalar("alter function stp_RMSFundWithdrawal rename to stp_RMSFundWithdrawal_off");
        try
        {
            Assert.Contains("alert('PG41:", await Gateway.Send(Lien("OBCHOLD", "RELEASE", 400, "U1001", "50100011112222")));
        }
        finally
        {
            Gateway.Scalar("alter function stp_RMSFundWithdrawal_off rename to stp_RMSFundWithdrawal");
        }
        // The failed call must leave the withdrawal count as it was.
        Assert.Equal(before, Gateway.Scalar("select count(*) from tblFundWithdrawal"));
    }
}
