/*
 * Runs rating, submission, issue and pending-image calls through the service against the seeded
 * policies, then reads results back with GetPolicy, GetPolicyByImage and History. Several tests
 * first call StartEndorsement, which opens image 3 of policy 1001 as a quote, and the call under
 * test then acts on that image. As the assertions read History, it lists one code per image in
 * image order. So HI, IF, QT means image 1 history, image 2 in force and image 3 quote.
 */
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Rating, new business and the steps that take a quote image to pending and in force. The
/// stand-in prices each coverage that has a limit from its seeded rate (BI 150, PD 90, COMP 70,
/// COLL 160, CDW 30, UIM 40). Image statuses: 1 in force, 2 quote, 3 pending, 4 history.
/// </summary>
public class QuoteJobTests : StandInTests {

    [Fact]
    public void RateQuote_PricesCoveragesFromRateTable() {
        var quote = GetPolicy("CAA1000002");
        // Setting limit 4 on coverage 1005 makes it rated, so the total is BI 150 + PD 90 + COMP
        // 70 = 310.
        quote.Vehicles[0].Coverages.Single(X => X.CoverageCodeId == 1005).CoverageLimitId = 4;

        var rated = Service.RateQuote(new(new RateQuoteRequest { Quote = quote, QuoteType = QuoteType.SaveAndRate })).ResponseData;

        // Only coverages that carry a premium are compared, in vehicle order. Coverage code 0 must
        // not appear at all in the rated result.
        Assert.Equal([(1001, 150m), (1002, 90m), (1005, 70m)], rated.Vehicles[0].Coverages.Where(X => X.Premium > 0).Select(X => (X.CoverageCodeId, X.Premium)));
        Assert.Equal(310m, rated.PaymentPlan.TotalPremium);
        Assert.DoesNotContain(rated.Vehicles[0].Coverages, X => X.CoverageCodeId == 0);
        // The rated quote comes back with CDW's limit "NONE" (32); rated again, CDW is not charged.
        var rerated = Service.RateQuote(new(new RateQuoteRequest { Quote = rated, QuoteType = QuoteType.SaveAndRate })).ResponseData;
        // The total stays 310 on the second pass instead of rising by CDW's 30.
        Assert.Equal(310m, rerated.PaymentPlan.TotalPremium);
    }

    [Fact]
    public void SavingQuoteWithLeasedVehicle_KeepsItsOneInterestListEntry() {
        var quote = GetPolicy("CAA1000001");
        (quote.PolicyNumber, quote.DiamondId, quote.DiamondPolicyImageNumber) = ("", 0, 0);
        // With number, id and image number cleared, the submit creates new policy 1004 instead of
        // changing 1001. The first interest is replaced by one on vehicle 2.
        quote.AdditionalInterests[0] = new AdditionalInterest { Name = "Tesla Finance", InterestTypeId = 2, VehicleNumber = 2, Address1 = "1 Tesla Rd", City = "Austin", State = "TX", PostalCode = "78725" };
        Service.SubmitApplication(new(new SubmitApplicationRequest { Quote = quote, CompanyId = 1, LobId = 1 }));

        var loaded = GetPolicyByImage(1004, 1);
        var interest = Assert.Single(loaded.AdditionalInterests);
        // The stored interest gets id 302, both as its own DiamondId and in Metadata.
        Assert.Equal(("Tesla Finance", 302, 302), (interest.Name, interest.DiamondId, interest.Metadata.Get<int>("DiamondId")));
        // Rating twice, the second time from a fresh load, must not add another interest list
        // entry. Id 303 stays unused and the policy still holds only 302.
        Service.RateQuote(new(new RateQuoteRequest { Quote = loaded, QuoteType = QuoteType.Quote }));
        Service.RateQuote(new(new RateQuoteRequest { Quote = GetPolicyByImage(1004, 1), QuoteType = QuoteType.Quote }));

        Assert.Null(Get<IDiamondInterestListPersistence>().GetAdditionalInterestAsDiamondObject(303));
        Assert.Equal(302, Assert.Single(GetPolicyByImage(1004, 1).AdditionalInterests).DiamondId);
    }

    [Fact]
    public void SubmitApplication_StoresNewPolicyReadBackByImage() {
        var quote = GetPolicy("CAA1000001");
        (quote.PolicyNumber, quote.DiamondId, quote.DiamondPolicyImageNumber) = ("", 0, 0);

        var submitted = Service.SubmitApplication(new(new SubmitApplicationRequest { Quote = quote, CompanyId = 1, LobId = 1 })).ResponseData.Quote;

        // The first id after the three seeded policies is 1004, starting at image 1. Client 504 is
        // recorded in metadata and the status is Inquiry.
        Assert.Equal((1004, 1, 504, QuoteStatusType.Inquiry), (submitted.DiamondId, submitted.DiamondPolicyImageNumber, submitted.Metadata.Get<int>("ClientId"), submitted.QuoteStatusId));
        var stored = GetPolicyByImage(1004, 1);
        // Status 2 marks a quote image, and the next number in the CAA series is assigned.
        Assert.Equal(("CAA1000004", 2, "Maria"), (stored.PolicyNumber, stored.Metadata.Get<int>("DiamondImageStatus"), stored.Insureds[0].FirstName));
        Assert.Equal(["CAMRY", "CR-V"], stored.Vehicles.Select(X => X.Model));
    }

    [Fact]
    public void SaveRateIssue_IssuesTheChangedQuote() {
        var quote = StartEndorsement().ResponseData;
        // Dropping coverage 1009 from the second vehicle lowers the total from the seeded 1040 to
        // 1010.
        quote.Vehicles[1].Coverages.Single(X => X.CoverageCodeId == 1009).IsDeleted = true;

        var issued = Service.SaveRateIssue(new(new SaveRateIssueRequest { Quote = quote })).ResponseData;

        // The issued image keeps number 3 and is now in force (status 1).
        Assert.Equal((3, 1, 1010m), (issued.DiamondPolicyImageNumber, issued.Metadata.Get<int>("DiamondImageStatus"), issued.PaymentPlan.TotalPremium));
        var current = GetPolicy("CAA1000001");
        // Lookup by number now returns image 3, so the in-force image moved from 2 to 3 and image
        // 2 became history.
        Assert.Equal((3, 1010m), (current.DiamondPolicyImageNumber, current.PaymentPlan.TotalPremium));
        Assert.Equal(["HI", "HI", "IF"], History());
    }

    [Fact]
    public void IssueQuote_PutsQuoteImageInForce() {
        StartEndorsement();

        // Only the id pair is sent; the quote opened by StartEndorsement is what gets issued.
        var response = Service.IssueQuote(new(new IssueQuoteRequest { DiamondPolicyId = 1001, DiamondPolicyImageNumber = 3 }));

        Assert.Equal(3, response.ResponseData.Quote.DiamondPolicyImageNumber);
        var current = GetPolicy("CAA1000001");
        Assert.Equal((3, 1), (current.DiamondPolicyImageNumber, current.Metadata.Get<int>("DiamondImageStatus")));
        Assert.Equal(["HI", "HI", "IF"], History());
    }

    [Fact]
    public void AcquirePendingImage_MakesQuotePending_UntilEndorsementDeletesIt() {
        StartEndorsement();

        var pending = Service.AcquirePendingImage(new(new AcquirePendingImageRequest { DiamondPolicyId = 1001, DiamondPolicyImageNumber = 3 })).ResponseData.Quote;

        // Image 3 is now pending (status 3).
        Assert.Equal((3, 3), (pending.DiamondPolicyImageNumber, pending.Metadata.Get<int>("DiamondImageStatus")));
        Assert.Equal(["HI", "IF", "PE"], History());
        // While a pending image exists, a new endorsement comes back with an error rather than
        // throwing.
        Assert.Contains("pending image", Assert.Single(StartEndorsement().Errors));
        // With DeleteExistingQuote the pending image is deleted and, 15 s later, the endorsement started again.
        var retried = StartEndorsement(deleteExistingQuote: true);
        Assert.True(retried.Success);
        // After the retry, image 3 is a quote again (status 2) instead of pending.
        Assert.Equal((3, 2), (retried.ResponseData.DiamondPolicyImageNumber, retried.ResponseData.Metadata.Get<int>("DiamondImageStatus")));
        Assert.Equal(["HI", "IF", "QT"], History());
    }
}
