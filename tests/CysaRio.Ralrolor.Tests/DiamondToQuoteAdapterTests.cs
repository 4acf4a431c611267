/*
 * Drives GenericDiamondToQuoteAdapter directly, with a catalog read from catalog.json and
 * hand-built version data, and checks how a policy image maps onto a Quote. Each test starts from
 * NewImage, changes one part and calls ConvertImageToQuote. The parts covered are location
 * numbering, policy and image status, driver exclusion and the transaction reason. The static
 * catalog and version data are only read, so the cases can share them.
 */
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Processors;
using Diamond.Common.Objects;
using DiamondPolicy = Diamond.Common.Objects.Policy;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Image to quote for a "CAA" policy number, which resolves to program 1 of catalog.json.
/// </summary>
public class DiamondToQuoteAdapterTests {

    static readonly CatalogService Catalog = new("catalog.json");

    /// <summary>
    /// Term 1 lasts six months. Exclude type 1 is rated and type 2 is not, which the
    /// driver-exclusion rows rely on.
    /// </summary>
    static readonly DiamondVersionData VersionData = new() {
        PolicyTerms = [new() { PolicyTermId = 1, Months = 6 }],
        DriverExcludeTypes = [new() { DriverExcludeTypeId = 1, IsRated = true }, new() { DriverExcludeTypeId = 2, IsRated = false }]
    };

    static GenericDiamondToQuoteAdapter Adapter() => new(Catalog, VersionData);

    static Address NewAddress(string street) => new() { HouseNumber = "12", StreetName = street, City = "Fresno", StateId = 5, Zip = "93701" };

    /// <summary>An in-force image, effective next month, with one vehicle garaged apart from the billing address.</summary>
    static DiamondPolicy.Image NewImage() {
        var image = new DiamondPolicy.Image {
            PolicyNumber = "CAA1000001", PolicyId = 7, PolicyImageNum = 1, PolicyTermId = 1, PolicyStatusCodeId = 1,
            EffectiveDate = new(DateTime.Today.AddMonths(1)),
            BillingAddressee = new() { Address = NewAddress("Mail St") }
        };
        image.Policy.Account = new();
        image.Policy.PolicyCurrentStatusId = 1;
        // The vehicle's garaging address differs from the billing address, so conversion yields
        // two separate locations.
        image.LOB.RiskLevel.Vehicles.Add(new() { GaragingAddress = new() { Address = NewAddress("Garage St") } });
        return image;
    }

    [Fact]
    public void ConvertImageToQuote_NumbersGaragingThenMailingAfterHighestLocation() {
        var adapter = Adapter();
        // Existing locations 1 and 3 make the highest number 3, so new ones start at 4. Garaging
        // gets 4 and mailing gets 5, both appended after the two existing entries.
        adapter.Quote = new Quote { Locations = [new() { LocationNumber = 1 }, new() { LocationNumber = 3 }] };

        var quote = adapter.ConvertImageToQuote(NewImage());

        Assert.Equal(4, quote.GaragingAddress);
        Assert.Equal(5, quote.MailingAddress);
        Assert.Equal(["12 Garage St", "12 Mail St"], quote.Locations.Skip(2).Select(X => X.Address1));
    }

    /// <summary>
    /// Policy status 2 maps to quote status 2 and keeps the cancel date. Status 1 maps to 1 and
    /// status 0 maps to 4, both without a cancel date, even though the image carries one.
    /// </summary>
    [Theory]
    [InlineData(2, 2, true)]
    [InlineData(1, 1, false)]
    [InlineData(0, 4, false)]
    public void ConvertImageToQuote_MapsPolicyStatusAndCancelDate(int diamondStatus, int policyStatusId, bool cancelled) {
        var cancelDate = DateTime.Today.AddDays(10);
        var image = NewImage();
        image.Policy.PolicyCurrentStatusId = diamondStatus;
        image.Policy.CancelDate = new(cancelDate);

        var quote = Adapter().ConvertImageToQuote(image);

        Assert.Equal(policyStatusId, quote.PolicyStatusId);
        Assert.Equal(cancelled ? new DateTimeOffset(cancelDate) : null, quote.CancelDate);
    }

    [Fact]
    public void ConvertImageToQuote_MapsImageStatusZeroToPending() {
        var image = NewImage();
        // Image status code 0 is expected to come out as 3 in the quote metadata.
        image.PolicyStatusCodeId = 0;

        var quote = Adapter().ConvertImageToQuote(image);

        Assert.Equal(3, quote.Metadata.Get<int>("DiamondImageStatus"));
    }

    /// <summary>
    /// Type 2 is marked non-rated and 99 is absent from DriverExcludeTypes; both rows expect an
    /// excluded driver. Types 1 and 0 do not. An excluded driver loses its license number and its
    /// violations.
    /// </summary>
    [Theory]
    [InlineData(2, true)]
    [InlineData(99, true)]
    [InlineData(1, false)]
    [InlineData(0, false)]
    public void ConvertImageToQuote_ExcludesDriversOfNonRatedType(int excludeTypeId, bool excluded) {
        var image = NewImage();
        image.LOB.RiskLevel.Drivers.Add(new() {
            DriverExcludeTypeId = excludeTypeId, Name = new() { DLN = "D1234567" },
            AccidentViolations = [new() { AccidentsViolationsTypeId = 501, AvDate = new(new DateTime(2024, 1, 5)) }]
        });

        var driver = Assert.Single(Adapter().ConvertImageToQuote(image).Drivers);

        Assert.Equal(excluded, driver.IsExcluded);
        Assert.Equal(excluded ? null : "D1234567", driver.LicenseInfo?.LicenseNumber);
        Assert.Equal(excluded ? 0 : 1, driver.Violations.Count);
    }

    [Fact]
    public void ConvertImageToQuote_KeepsTransactionReasonIdAsText() {
        var image = NewImage();
        // The numeric reason id is passed through as its decimal text, so 42 becomes "42".
        image.TransactionReasonId = 42;

        Assert.Equal("42", Adapter().ConvertImageToQuote(image).TransactionReason);
    }
}
