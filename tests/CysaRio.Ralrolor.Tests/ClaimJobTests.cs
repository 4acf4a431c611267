/*
 * Checks the claim lookups against two claims seeded on policy CAA1000002 (id 1002). All but the
 * last test read through Service; the last calls Persistence directly. Each claim's CarrierId
 * holds its control number as text, and its QuoteId holds the policy id.
 */
namespace CysaRio.Ralrolor.Tests;

/// <summary>The two seeded claims of policy 1002: CL26-0001 (control 7001) and CL26-0002 (control 7002).</summary>
public class ClaimJobTests : StandInTests {

    [Fact]
    public void GetClaims_LoadsEveryClaimOfPolicyNumber() {
        var claims = Service.GetClaims(new("CAA1000002")).ResponseData;

        Assert.Equal([("CL26-0001", "7001", 1002), ("CL26-0002", "7002", 1002)], claims.Select(X => (X.ClaimNumber, X.CarrierId, X.QuoteId)));
    }

    [Fact]
    public void LoadClaimInquiry_LoadsClaimWithItsPolicyId() {
        var claim = Service.LoadClaimInquiry(new("CL26-0002")).ResponseData;

        Assert.Equal(("CL26-0002", "7002", 1002), (claim.ClaimNumber, claim.CarrierId, claim.QuoteId));
        Assert.Equal(new DateTime(2026, 11, 15), claim.LossDate.Date);
    }

    [Fact]
    public void GetIdsFromClaimNumber_ReturnsControlPolicyAndImageIds() {
        var ids = Service.GetIdsFromClaimNumber(new("CL26-0001")).ResponseData;

        // Control id 7001 matches the CarrierId text asserted in the other tests, and the claim
        // sits on policy image 1.
        Assert.Equal((7001, 1002, 1), (ids.ClaimControlId, ids.PolicyId, ids.PolicyImageNumber));
    }

    [Fact]
    public void LoadClaimDetailInfo_LoadsClaimOfNumberAlone() {
        // With an id of 0 the claim is found by its number alone, and a number that was not seeded
        // gives null rather than an error.
        var claim = Persistence.LoadClaimDetailInfo(0, "CL26-0001");

        Assert.Equal(("CL26-0001", "7001", 1002), (claim.ClaimNumber, claim.CarrierId, claim.QuoteId));
        Assert.Null(Persistence.LoadClaimDetailInfo(0, "CL99-0000"));
    }
}
