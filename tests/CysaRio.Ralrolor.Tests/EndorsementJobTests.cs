using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>Transactions on seeded policy 1001, whose image 2 is in force and image 1 history.</summary>
public class EndorsementJobTests : StandInTests {

    [Fact]
    public void StartEndorsement_OpensQuoteImage_AndWithoutDeleteRefusesSecond() {
        var quote = StartEndorsement().ResponseData;

        Assert.Equal((1001, 3, 2), (quote.DiamondId, quote.DiamondPolicyImageNumber, quote.Metadata.Get<int>("DiamondImageStatus")));
        Assert.Equal(["HI", "IF", "QT"], History());
        var second = StartEndorsement();
        Assert.Contains("pending quote", Assert.Single(second.Errors));
        Assert.Null(second.ResponseData);
    }

    [Fact]
    public void StartEndorsement_DeletesPendingQuote_ThenStartsAgain() {
        StartEndorsement();

        // The library waits 15 s after deleting the open quote.
        var retried = StartEndorsement(deleteExistingQuote: true);

        Assert.True(retried.Success);
        Assert.Equal(3, retried.ResponseData.DiamondPolicyImageNumber);
        Assert.Equal(["HI", "IF", "QT"], History());
        // A second start that fails too is returned as the response's error.
        var failed = StartEndorsement(deleteExistingQuote: true, imageNumber: 9);
        Assert.Contains("no image 9", Assert.Single(failed.Errors));
    }

    [Fact]
    public void CancelPolicy_IssuesCancellationImageWithItsDate() {
        var effective = DateTimeOffset.UtcNow.AddDays(20);

        var imageNumber = Service.CancelPolicy(new(new CancelPolicyRequest { DiamondId = 1001, PolicyImageNumber = 2, EffectiveDate = effective, Reason = "Insured request" })).ResponseData;

        Assert.Equal(3, imageNumber);
        var cancelled = GetPolicyByImage(1001, 3);
        Assert.Equal((2, 1), (cancelled.PolicyStatusId, cancelled.Metadata.Get<int>("DiamondImageStatus")));
        // The library sends the clock time without its offset; allow for any server offset.
        Assert.InRange(cancelled.CancelDate!.Value, effective.AddDays(-1), effective.AddDays(1));
        Assert.Equal(["HI", "HI", "IF"], History());
    }
}
