/*
 * Exercises the billing calls against seeded policies 1001 and 1002. Each test acts through
 * Service, then reads the result back through another Service call or directly through
 * Persistence. The asserted figures depend on the seeded data: 1001 bills 1105 and has one 233
 * payment. Policy 1002 has one 265 payment and nothing owed. Card and bank setups are checked by
 * loading the stored payment profiles or EFT account of policy 1001 and client 501.
 */
using CysaRio.Ralrolor.Services.Request;
using ProfilesResponse = Diamond.SDK.Services.Messages.CreditCardService.LoadCustomerAndPaymentProfiles.Response;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Billing of seeded policy 1001 (nine due dates, 1105 billed, 233 paid) and its client 501, and
/// the payment setups read back through the calls that load them.
/// </summary>
public class BillingJobTests : StandInTests {

    [Fact]
    public void GetBillingSummary_SumsCashAndOpenDueDates() {
        var response = Service.GetBillingSummary(new(1001));

        Assert.Empty(response.Errors);
        var summary = response.ResponseData;
        // Balance is billed minus paid, 1105 - 233 = 872, and nothing is owed to reinstate.
        Assert.Equal((872m, 233m, 0m), (summary.Balance, summary.PaidToDate, summary.AmountToReinstate));
        Assert.Equal([233m], summary.Payments.Select(X => X.Amount));
        // The 872 balance is spread over eight open due dates of 109 each (8 × 109 = 872), so one
        // of the nine due dates no longer counts as scheduled.
        Assert.Equal(Enumerable.Repeat(109m, 8), summary.ScheduledInstallments.Select(X => X.Amount));
    }

    [Fact]
    public void LoadFutureInstallments_SplitsOpenInstallmentsFromTheirFees() {
        var billing = Service.LoadFutureInstallments(new(new LoadFutureInstallmentsRequest { PolicyId = 1001, PolicyImageNumber = 2 })).ResponseData;

        Assert.Equal(109m, billing.FutureInstallmentAmount);
        // Each open installment's 109 is split into 104 of premium plus one 5 Service Charge fee.
        // ChargedPremium therefore leaves the fee out, while FutureInstallmentAmount includes it.
        Assert.Equal(Enumerable.Repeat(104m, 8), billing.Installments.Select(X => X.ChargedPremium));
        Assert.All(billing.Installments, X => Assert.Equal(("Service Charge", 5m), (Assert.Single(X.Fees).Description, X.Fees[0].Amount)));
    }

    [Fact]
    public void ApplyPayment_AddsCashToPolicyOfNumber() {
        // The payment is addressed by policy number rather than id; CAA1000001 is policy 1001, the
        // one read back below.
        var response = Service.ApplyPayment(new(new ApplyCashRequest { PolicyNumber = "CAA1000001", CashAmount = 50m }));

        Assert.True(response.Success);
        var summary = Service.GetBillingSummary(new(1001)).ResponseData;
        Assert.Equal([233m, 50m], summary.Payments.Select(X => X.Amount));
        // The new 50 is listed after the seeded 233 and lowers the balance from 872 to 822.
        Assert.Equal(822m, summary.Balance);
    }

    [Fact]
    public void MakePayment_AddsCashToPolicyOfNumber() {
        // This goes to Persistence directly instead of through Service; CAA1000002 is policy 1002.
        Persistence.MakePayment("CAA1000002", 40m);

        var summary = Service.GetBillingSummary(new(1002)).ResponseData;
        Assert.Equal([265m, 40m], summary.Payments.Select(X => X.Amount));
        // The balance ends at -40, so the seeded 265 already covered what 1002 was billed and the
        // extra 40 shows as a credit.
        Assert.Equal(-40m, summary.Balance);
    }

    [Fact]
    public void SaveCreditCardData_StoresTheCardAsDefaultProfile() {
        var request = new SaveCreditCardDataRequest {
            PolicyId = 1001, ClientId = 501, PolicyImageNumber = 2, Token = "tok-visa", LastFourDigits = "1111", ExpirationDate = "12/30",
            CardType = "Visa", CardholderFirstName = "Maria", CardholderLastName = "Lopez"
        };

        Assert.True(Service.SaveCreditCardData(new(request)).Success);

        // The saved card is read back by policy id and client id, and the cast reaches the profile
        // list of the SDK response.
        var profile = Assert.Single(((ProfilesResponse)Persistence.LoadCustomerAndPaymentProfiles(1001, 501)).ResponseData.PaymentProfiles);
        // A single saved Visa card is expected to carry card type 2 and be marked default.
        Assert.Equal(("tok-visa", "1111", "12/30", 2, "Maria", "Lopez", true), (profile.Token, profile.CcLast4, profile.CardExpire, profile.CardTypeId, profile.FirstName, profile.LastName, profile.IsDefault));
    }

    [Fact]
    public void SetupRecurringRCCPPayment_MakesTheNewCardTheDefault() {
        SetupRecurringRCCPPaymentRequest Card(string token, string type) => new() {
            PolicyId = 1001, ClientId = 501, PolicyImageNumber = 2, Token = token, Last4 = "0005", CardExpiration = "01/29",
            CreditCardType = type, FirstName = "Maria", LastName = "Lopez"
        };

        Assert.True(Service.SetupRecurringRCCPPayment(new(Card("tok-mc", "MasterCard"))).Success);
        // The type is given in lowercase here, and the assertion below still expects it to come
        // back as card type 4.
        Assert.True(Service.SetupRecurringRCCPPayment(new(Card("tok-amex", "amex"))).Success);

        var profiles = ((ProfilesResponse)Persistence.LoadCustomerAndPaymentProfiles(1001, 501)).ResponseData.PaymentProfiles;
        // Both cards are kept in the order saved, but only the last one is default, so the
        // MasterCard (type 1) loses the flag.
        Assert.Equal([("tok-mc", 1, false), ("tok-amex", 4, true)], profiles.Select(X => (X.Token, X.CardTypeId, X.IsDefault)));
    }

    [Fact]
    public void SetupRecurringEFTPayment_UpdatesThePolicyAccount() {
        SetupRecurringEFTPaymentsRequest Account(string accountNumber) => new() {
            PolicyNumber = "CAA1000001", PolicyId = 1001, PolicyImageNumber = 2, RoutingNumber = "121000358", AccountNumber = accountNumber,
            NameOfInstitution = "Bank of Example", NameOnAccount = "Maria Lopez", DeductionDay = 5
        };

        var first = Service.SetupRecurringEFTPayment(new(Account("111222333"))).ResponseData;
        var second = Service.SetupRecurringEFTPayment(new(Account("444555666"))).ResponseData;

        Assert.True(first > 0);
        // The second setup returns the same id as the first, so it updates the policy's account in
        // place rather than adding another.
        Assert.Equal(first, second);
        // The account is loaded by policy id and by policy number, and both must show the routing
        // number and the later account number.
        foreach (var account in new[] { Persistence.LoadEFTInformation(1001), Persistence.LoadEFTInformation("CAA1000001") }) {
            Assert.Equal(("121000358", "444555666"), (account.RoutingNumber, account.AccountNumber));
        }
    }
}
