/*
 * Builds quotes in memory and converts them to policy images with GenericQuoteToDiamondAdapter.
 * The checks cover phone and zip formatting, pay-plan choice, bill method, garaging, license
 * dates, scheduled equipment, duplicate violations and numbering. Tests about an existing policy
 * first call LoadExistingImage with a hand-built image, and ConvertQuoteToImage then updates or
 * keeps what it finds there, so the load must come before the conversion. Every test builds its
 * own adapter, so no adapter state is shared between cases.
 */
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Processors;
using Diamond.Common.Enums;
using Diamond.Common.Objects;
using DiamondPolicy = Diamond.Common.Objects.Policy;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Quote to image for program 1, version 1 of catalog.json, with no producer code so neither
/// persistence is reached.
/// </summary>
public class QuoteToDiamondAdapterTests {

    /// <summary>
    /// Company-state-LOB id given to the adapter; pay plans carrying any other id are skipped.
    /// </summary>
    const int CSLOB = 7;
    /// <summary>
    /// Used as both the policy and transaction effective date; pay plans are matched against this
    /// day.
    /// </summary>
    static readonly DateTimeOffset EffectiveDate = new(new DateTime(2025, 3, 1));
    static readonly CatalogService Catalog = new("catalog.json");

    /// <summary>
    /// Bill method 2 exists only for term 1 (six months), so a quote of any other term finds none.
    /// Exclude type 1 is rated and type 2 is not.
    /// </summary>
    static readonly DiamondVersionData VersionData = new() {
        BillMethods = [new() { BillMethodId = 2, PolicyTermId = 1 }],
        PolicyTerms = [new() { PolicyTermId = 1, Months = 6 }],
        DriverExcludeTypes = [new() { DriverExcludeTypeId = 1, Description = "Rated", IsRated = true }, new() { DriverExcludeTypeId = 2, Description = "Excluded" }]
    };

    /// <summary>
    /// Only the billing pay plans vary between tests; the other constructor arguments stay fixed.
    /// </summary>
    static GenericQuoteToDiamondAdapter Adapter(params DiamondBillingPayPlan[] payPlans) =>
        new(Catalog, null, null, CSLOB, VersionData, new DiamondSystemData { BillingPayPlans = [.. payPlans] });

    /// <summary>
    /// By default there is one insured and one location, and the mailing and garaging numbers both
    /// point at location 1.
    /// </summary>
    static Quote NewQuote(QuoteType type = QuoteType.Policy, string homePhone = "", string zipFour = null) => new() {
        ProgramId = 1, ProgramVersionId = 1, QuoteTypeId = type, Term = 6, EffectiveDate = EffectiveDate, TransactionEffectiveDate = EffectiveDate,
        Insureds = [new() { FirstName = "Ann", LastName = "Lee", HomePhone = homePhone }],
        Locations = [new() { LocationNumber = 1, Address1 = "12 Main St", City = "Fresno", State = "CA", PostalCode = "93701", ZipFour = zipFour }],
        MailingAddress = 1, GaragingAddress = 1
    };

    /// <summary>
    /// The DiamondId metadata ties a quote driver to a driver of the loaded image, as the
    /// endorsement test does with 3. New business leaves it 0.
    /// </summary>
    static Driver NewDriver(int number, int diamondId = 0, params Violation[] violations) {
        var driver = new Driver { DriverNumber = number, FirstName = $"Driver{number}", RelationshipId = 1, Violations = [.. violations] };
        driver.Metadata.Set("DiamondId", diamondId);
        return driver;
    }

    static Vehicle NewVehicle(int number, int diamondId = 0) {
        var vehicle = new Vehicle { VehicleNumber = number, Make = "Ford", OwnershipTypeId = 2 };
        vehicle.Metadata.Set("DiamondId", diamondId);
        return vehicle;
    }

    /// <summary>
    /// The conviction day defaults to 20, so violations differ only where a test says so.
    /// </summary>
    static Violation NewViolation(int listId, int incidentDay, int convictionDay = 20) =>
        new() { ViolationListId = listId, IncidentDate = new DateTime(2024, 1, incidentDay), ConvictionDate = new DateTime(2024, 2, convictionDay) };

    /// <summary>
    /// Ten digits in any punctuation become the parenthesised form. An 11-digit number with a
    /// leading 1 comes out as an empty string.
    /// </summary>
    [Theory]
    [InlineData("555.123.4567", "(555)123-4567")]
    [InlineData("1-555-123-4567", "")]
    public void ConvertQuoteToImage_FormatsTenDigitPhonesOnly(string phone, string expected) {
        var image = Adapter().ConvertQuoteToImage(NewQuote(homePhone: phone));

        Assert.Equal(expected, image.PolicyHolder.Phones.Single(X => X.TypeId == PhoneType.Home).Number);
    }

    /// <summary>
    /// A zip-four of all zeros is left off instead of being appended.
    /// </summary>
    [Theory]
    [InlineData("6789", "93701-6789")]
    [InlineData("0000", "93701")]
    public void ConvertQuoteToImage_AppendsZipFourUnlessZeros(string zipFour, string expected) {
        var image = Adapter().ConvertQuoteToImage(NewQuote(zipFour: zipFour));

        Assert.Equal(expected, image.Policy.Client.Address.Zip);
    }

    [Fact]
    public void ConvertQuoteToImage_PicksPayPlanOpenOnEffectiveDateByDescription() {
        // Catalog plan 3 ("Monthly CC") has no Diamond id, so the billing pay plans are searched.
        var quote = NewQuote();
        quote.PaymentPlan = new PaymentPlan { PaymentPlanListId = 3 };
        DiamondBillingPayPlan Plan(int id, string description, DateTime start, DateTime end, int cslob = CSLOB) =>
            new() { BillingPayPlanId = id, Description = description, PolicyTermId = 1, BillMethodId = 2, CompanyStateLobId = cslob, NewBusinessStartDate = start, NewBusinessEndDate = end };

        // Plan 10 ends before the effective day, plan 11 starts the day after it, and plan 12 has
        // another CSLOB id. Plan 13 runs through the effective day itself and matches the
        // description despite case and a double space, so 13 is picked.
        var image = Adapter(
            Plan(10, "Monthly CC", new(2024, 1, 1), new(2025, 2, 28)),
            Plan(11, "Monthly CC", new(2025, 3, 2), new(2026, 1, 1)),
            Plan(12, "Monthly CC", new(2025, 1, 1), new(2026, 1, 1), cslob: CSLOB + 1),
            Plan(13, "MONTHLY  cc", new(2025, 1, 1), new(2025, 3, 1))).ConvertQuoteToImage(quote);

        // The chosen plan is written both on the image and on its account.
        Assert.Equal(13, image.CurrentPayplanId);
        Assert.Equal(13, image.Policy.Account.BillingPayPlanId);
    }

    [Fact]
    public void ConvertQuoteToImage_LeavesBillMethodZeroForTermWithoutOne() {
        var quote = NewQuote();
        // Term 12 has no bill method in VersionData, so BillMethodId stays 0 rather than the
        // conversion failing.
        quote.Term = 12;

        Assert.Equal(0, Adapter().ConvertQuoteToImage(quote).Policy.Account.BillMethodId);
    }

    [Fact]
    public void ConvertQuoteToImage_GaragesPOBoxClientAtFirstLocationWithoutGaragingNumber() {
        var quote = NewQuote();
        (quote.Locations[0].Address1, quote.GaragingAddress) = ("PO Box 44", 0);
        quote.Vehicles = [NewVehicle(1)];

        var vehicle = Adapter().ConvertQuoteToImage(quote).LOB.RiskLevel.Vehicles[0];

        // With a PO Box first location and GaragingAddress 0, the vehicle still takes city and zip
        // from location 1. The territory number here equals the zip's numeric value.
        Assert.Equal(("Fresno", "93701", 93701), (vehicle.GaragingAddress.Address.City, vehicle.GaragingAddress.Address.Zip, vehicle.TerritoryNum));
    }

    [Fact]
    public void ConvertQuoteToImage_UpdatesExistingWorkPhones() {
        var existing = new DiamondPolicy.Image();
        existing.PolicyHolder.Name.FirstName = "Ann";
        existing.PolicyHolder.Phones.Add(new() { TypeId = PhoneType.Business, Number = "(555)000-0001" });
        // The old work phone sits on both the policy holder and the client, so both lists must be
        // updated.
        existing.Policy.Client = new() { Name = new(), Phones = [new() { TypeId = PhoneType.Business, Number = "(555)000-0001" }] };
        var quote = NewQuote();
        quote.Insureds[0].WorkPhone = "555.222.3333";
        var adapter = Adapter();
        adapter.LoadExistingImage(existing);

        var image = adapter.ConvertQuoteToImage(quote);

        // Assert.Single with a predicate proves the old number was replaced, not joined by a
        // second business phone.
        Assert.Equal("(555)222-3333", Assert.Single(image.PolicyHolder.Phones, X => X.TypeId == PhoneType.Business).Number);
        Assert.Equal("(555)222-3333", Assert.Single(image.Policy.Client.Phones, X => X.TypeId == PhoneType.Business).Number);
    }

    /// <summary>
    /// In the first row the international date is used as given. In the second, with no
    /// international date, the date is derived from 24 months licensed abroad and DateLicensed is
    /// not used.
    /// </summary>
    [Theory]
    [InlineData("2015-06-01", "0001-01-01", "2015-06-01")]
    [InlineData("0001-01-01", "2020-01-01", null)]
    public void ConvertQuoteToImage_TakesInternationalLicenseDateOrEstimatesIt(string intDateLicensed, string dateLicensed, string expected) {
        var quote = NewQuote();
        quote.Drivers = [NewDriver(1)];
        quote.Drivers[0].LicenseInfo = new() { LicenseState = "IT", MonthsLicensedInternationally = 24, IntDateLicensed = DateTime.Parse(intDateLicensed), DateLicensed = DateTime.Parse(dateLicensed) };

        var licensed = Adapter().ConvertQuoteToImage(quote).LOB.RiskLevel.Drivers[0].Name.DLDate.DateTime;

        // Without an international date, 24 months before today in program time.
        var date = expected is null ? DateTime.Today.AddMonths(-24) : DateTime.Parse(expected);
        // A window of one day on each side absorbs the gap between local today and the program's
        // time.
        Assert.InRange(licensed, date.AddDays(-1), date.AddDays(1));
    }

    [Fact]
    public void ConvertQuoteToImage_SchedulesCustomEquipmentNotDeletedInPlaceOfExistingItems() {
        var existing = new DiamondPolicy.Image();
        // The existing vehicle already schedules one item, which the quote's equipment takes the
        // place of.
        existing.LOB.RiskLevel.Vehicles.Add(new() { VehicleNum = new(1), ScheduledItems = [new() { Description = "Special Equipment Item", Amount = 500m }] });
        var quote = NewQuote(QuoteType.Endorsement);
        quote.Vehicles = [NewVehicle(1, 1)];
        quote.Vehicles[0].CustomEquipment = [new() { ItemDescription = "Rims", ItemValue = 500m }, new() { ItemDescription = "Stereo", ItemValue = 300m, IsDeleted = true }];
        var adapter = Adapter();
        adapter.LoadExistingImage(existing);

        var vehicle = adapter.ConvertQuoteToImage(quote).LOB.RiskLevel.Vehicles[0];

        // Only Rims counts; the deleted Stereo's 300 is left out, giving 500.
        Assert.Equal(500m, vehicle.CustomEquipmentAmount);
        // Items marked for deletion are filtered out, so the comparison sees only the active
        // schedule, which is Rims alone.
        Assert.Equal(["Rims"], vehicle.ScheduledItems.Where(X => X.DetailStatusCode != (int)EditTypeAction.Delete).Select(X => X.Description));
    }

    [Fact]
    public void ConvertQuoteToImage_SendsDuplicateViolationOnce() {
        var quote = NewQuote();
        // Only the second violation repeats the first in every field; the others each differ in
        // day, list id or conviction day.
        quote.Drivers = [NewDriver(1, 0, NewViolation(1, 5), NewViolation(1, 5), NewViolation(1, 6), NewViolation(2, 5), NewViolation(1, 5, convictionDay: 21))];

        var image = Adapter().ConvertQuoteToImage(quote);

        // The repeat is flagged as deleted on the quote itself, so conversion changes its input as
        // well as building the image.
        Assert.Equal([false, true, false, false, false], quote.Drivers[0].Violations.Select(X => X.IsDeleted));
        Assert.Equal(3, image.LOB.RiskLevel.Drivers[0].AccidentViolations.Count);
    }

    [Fact]
    public void ConvertQuoteToImage_RenumbersNewBusinessInOrder() {
        var quote = NewQuote();
        // Quote numbers 5 and 9 for drivers, and 4 and 8 for vehicles, are not kept for new
        // business.
        quote.Drivers = [NewDriver(5, 0, NewViolation(1, 5), NewViolation(2, 6)), NewDriver(9, 0, NewViolation(1, 7))];
        quote.Vehicles = [NewVehicle(4), NewVehicle(8)];

        var image = Adapter().ConvertQuoteToImage(quote);

        var drivers = image.LOB.RiskLevel.Drivers;
        var vehicles = image.LOB.RiskLevel.Vehicles;
        // Drivers and vehicles become 1 and 2. The three violations are numbered 1 to 3 across
        // both drivers, and the 20 coverages run 1 to 20 in vehicle order.
        Assert.Equal([1, 2], drivers.Select(X => X.DriverNum.Id));
        Assert.Equal([1, 2], drivers.Select(X => X.DriverDisplayNum));
        Assert.Equal([1, 2, 3], drivers.SelectMany(X => X.AccidentViolations).Select(X => X.ViolationNum.Id));
        Assert.Equal([1, 2], vehicles.Select(X => X.VehicleNum.Id));
        Assert.Equal([1, 2], vehicles.Select(X => X.VehicleDisplayNum));
        Assert.Equal(Enumerable.Range(1, 20), vehicles.SelectMany(X => X.Coverages).Select(X => X.CoverageNum.Id));
    }

    [Fact]
    public void ConvertQuoteToImage_KeepsNumbersOnEndorsementAndContinuesNewCoverages() {
        var existing = new DiamondPolicy.Image();
        existing.LOB.RiskLevel.Drivers.Add(new() {
            DriverNum = new(3), DriverDisplayNum = 3, Name = new(),
            AccidentViolations = [new() { ViolationNum = new(7), AccidentsViolationsTypeId = 501, AvDate = new(new DateTime(2024, 1, 5)) }]
        });
        existing.LOB.RiskLevel.Vehicles.Add(new() { VehicleNum = new(1), Coverages = [new() { CoverageNum = new(10), CoverageCodeId = 1 }] });
        existing.LOB.RiskLevel.Vehicles.Add(new() { VehicleNum = new(2), Coverages = [new() { CoverageNum = new(14), CoverageCodeId = 1 }] });
        var quote = NewQuote(QuoteType.Endorsement);
        quote.Drivers = [NewDriver(3, 3, NewViolation(1, 5))];
        quote.Vehicles = [NewVehicle(1, 1), NewVehicle(2, 2)];
        var adapter = Adapter();
        adapter.LoadExistingImage(existing);

        var image = adapter.ConvertQuoteToImage(quote);

        var driver = Assert.Single(image.LOB.RiskLevel.Drivers);
        // Driver 3 and violation 7 keep their existing numbers instead of being renumbered from 1.
        Assert.Equal(3, driver.DriverNum.Id);
        Assert.Equal(7, Assert.Single(driver.AccidentViolations).ViolationNum.Id);
        // Existing coverage numbers 10 and 14 are kept. New coverages continue after the highest
        // existing number, 14, so vehicle 1 adds 15 to 23 and vehicle 2 adds 24 to 32.
        Assert.Equal([10, .. Enumerable.Range(15, 9)], image.LOB.RiskLevel.Vehicles[0].Coverages.Select(X => X.CoverageNum.Id));
        Assert.Equal([14, .. Enumerable.Range(24, 9)], image.LOB.RiskLevel.Vehicles[1].Coverages.Select(X => X.CoverageNum.Id));
    }
}
