/*
 * Reads and searches the seeded policies through the service and checks the mapped quote fields,
 * image numbers and search rows. A policy number selects the current image, while a DiamondId with
 * an image number loads that exact image. The one test that changes the process's zone belongs to
 * the LocalZone collection together with the rest of this class.
 */
using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>Tests that set the process's local zone, run apart from all others.</summary>
[CollectionDefinition(nameof(LocalZone), DisableParallelization = true)]
public class LocalZone { }

/// <summary>Policy reads and searches against the seeded policies 1001 to 1003.</summary>
[Collection(nameof(LocalZone))]
public class PolicyJobTests : StandInTests {

    [Fact]
    public void GetPolicy_LoadsCurrentImageOfPolicyNumber() {
        var response = Service.GetPolicy(new(new GetPolicyRequest { PolicyNumber = "CAA1000001" }));

        Assert.True(response.Success);
        var quote = response.ResponseData.Policy;
        // Policy 1001 is current at image 2, so a lookup by number returns image 2 rather than 1.
        Assert.Equal(("CAA1000001", 1001, 2), (quote.PolicyNumber, quote.DiamondId, quote.DiamondPolicyImageNumber));
        Assert.Equal("AG001", quote.ProducerCode);
        var insured = Assert.Single(quote.Insureds);
        Assert.Equal(("Maria", "Lopez", "5552010101", "5553010101", "maria.lopez@example.com"), (insured.FirstName, insured.LastName, insured.HomePhone, insured.CellPhone, insured.Email));
        // Drivers keep their order, and only the second is excluded.
        Assert.Equal([false, true], quote.Drivers.Select(X => X.IsExcluded));
        Assert.Equal(["CAMRY", "CR-V"], quote.Vehicles.Select(X => X.Model));
        var interest = Assert.Single(quote.AdditionalInterests);
        // The interest's Diamond id travels in Metadata, and its vehicle number ties it to the
        // second vehicle.
        Assert.Equal(("Honda Financial Services", 2, 301), (interest.Name, interest.VehicleNumber, interest.Metadata.Get<int>("DiamondId")));
        Assert.Equal(1040m, quote.PaymentPlan.TotalPremium);
    }

    [Fact]
    public void GetPolicy_ReadsImageDatesInTheServerZone() {
        // Run where the program is (America/Los_Angeles), seeded effective 2026-08-01 00:01 and
        // cancelled 2026-11-01, on either side of the change to standard time.
        var zone = Environment.GetEnvironmentVariable("TZ");
        // On Unix .NET reads the local zone from TZ. ClearCachedData drops the cached local zone
        // so the new value takes effect.
        Environment.SetEnvironmentVariable("TZ", "America/Los_Angeles");
        TimeZoneInfo.ClearCachedData();
        try {
            var quote = GetPolicy("CAA1000003");

            // The expected clock times are those of that zone, so reading the dates in any other
            // zone would shift them.
            Assert.Equal((new DateTime(2026, 8, 1, 0, 1, 0), new DateTime(2026, 11, 1)), (quote.EffectiveDate.DateTime, quote.CancelDate!.Value.DateTime));
        }
        finally {
            // Restores the previous value; null removes the variable. The cache is cleared again
            // so later tests see their own zone.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void GetPolicyByImage_LoadsThatImageAndItsPolicyNumber() {
        // Image 1 of policy 1001 is history (status 4) and has only one vehicle and no interest.
        var response = Service.GetPolicyByImage(new(new GetPolicyRequest { DiamondId = 1001, PolicyImageNumber = 1 }));

        Assert.Equal("CAA1000001", response.ResponseData.PolicyNumber);
        var quote = response.ResponseData.Policy;
        Assert.Equal(1, quote.DiamondPolicyImageNumber);
        Assert.Equal(4, quote.Metadata.Get<int>("DiamondImageStatus"));
        Assert.Equal("CAMRY", Assert.Single(quote.Vehicles).Model);
        Assert.Empty(quote.AdditionalInterests);
    }

    /// <summary>
    /// A null first name searches on the last name alone and matches both policies that share it,
    /// in policy-number order.
    /// </summary>
    [Theory]
    [InlineData("Maria", "Lopez", "CAA1000001")]
    [InlineData(null, "Lopez", "CAA1000001 CAA1000003")]
    public void SearchByName_MatchesFullNameOrOneNameOnly(string firstName, string lastName, string policyNumbers) {
        var response = Service.SearchByName(new(new SearchByNameRequest { FirstName = firstName, LastName = lastName }));

        Assert.True(response.Success);
        Assert.Equal(policyNumbers.Split(' '), response.ResponseData.Select(X => X.PolicyNumber));
    }

    [Fact]
    public void SearchByPolicyNumber_ReturnsThePolicyRow() {
        var result = Service.SearchByPolicyNumber(new("CAA1000003")).ResponseData;

        // A cancelled policy is still found by number. The address is joined as street, city,
        // state and zip.
        Assert.Equal((1003, "Marian Lopez", "Cancelled", "AG001"), (result.DiamondId, result.PolicyHolder, result.Status, result.ProducerCode));
        Assert.Equal("9 Pine Rd, Fresno, CA 93701", result.Address);
    }

    [Fact]
    public void SearchByEmail_FindsPolicyOfEmailAddress() {
        var result = Service.SearchByEmail(new("maria.lopez@example.com")).ResponseData;

        Assert.Equal(("CAA1000001", "Maria Lopez", "In Force"), (result.PolicyNumber, result.PolicyHolder, result.Status));
    }

    [Fact]
    public void SearchByPhone_FindsPolicyOfAnyFormatOfTheNumber() {
        // The number is given with dashes yet matches the stored parenthesised form, so the search
        // does not depend on punctuation.
        var result = Service.SearchByPhone(new("555-302-0202")).ResponseData;

        Assert.Equal(("CAA1000002", "(555)202-0202"), (result.PolicyNumber, result.PhoneNumber));
    }
}
