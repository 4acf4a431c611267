using CysaRio.Quoting.Framework.Entities;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Provider;
using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Agencies, programs, system data and additional interest lists (seeded list 301), and the login
/// that every call starts with.
/// </summary>
public class ReferenceDataJobTests : StandInTests {

    /// <summary>
    /// The second case passes id 0 with the lowercase code "ag002" and still expects AG002, so
    /// lookup falls back to the code and matches it regardless of case.
    /// </summary>
    [Theory]
    [InlineData(11, null, "AG001", "Sunrise Insurance Agency", "agent@sunrise.example.com")]
    [InlineData(0, "ag002", "AG002", "Harbor Insurance Services", "service@harbor.example.com")]
    public void GetAgency_ById_OrByCode_LoadsTheOffice(int agencyId, string agencyCode, string code, string name, string email) {
        var office = Service.GetAgency(new(new GetAgencyRequestData { AgencyId = agencyId, AgencyCode = agencyCode })).ResponseData;

        Assert.Equal((code, name, email), (office.OfficeCode, office.OfficeName, office.ContactEmail));
    }

    [Fact]
    public void GetPrograms_ListsCatalogPrograms() {
        Assert.Equal([(1, "CAA", "CA"), (2, "TXA", "TX")], Service.GetPrograms().Select(X => (X.ProgramId, X.Code, X.State)));
    }

    [Fact]
    public void GetSystemDate_ReturnsTheServersClock() {
        var date = Persistence.GetSystemDate();

        Assert.InRange(date!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void GetAdditionalInterest_FindsListByNameCityStateAndZip() {
        var interest = Persistence.GetAdditionalInterest(new AdditionalInterest { Name = "Honda", City = "Alpharetta", State = "GA", PostalCode = "30009" });

        Assert.Equal((301, "Honda Financial Services", "POBox 1027"), (interest.DiamondId, interest.Name, interest.Address1));
    }

    [Fact]
    public void AddAdditionalInterest_StoresListReadBackById() {
        var lists = Get<IDiamondInterestListPersistence>();
        var interest = new AdditionalInterest { Name = "Acme Auto Finance", Address1 = "77 Market St", City = "San Francisco", State = "ca", PostalCode = "94105" };

        lists.AddAdditionalInterest(interest);

        // The seed holds list 301, so the add must write a newer id back onto the object it was
        // passed.
        Assert.True(interest.DiamondId > 301);
        var stored = lists.GetAdditionalInterestAsDiamondObject(interest.DiamondId);
        Assert.Equal("Acme Auto Finance", stored.Name.CommercialName1);
        // Address1 "77 Market St" comes back split into house number and street, and the lowercase
        // "ca" resolves to state id 5.
        Assert.Equal(("77", "Market St", "San Francisco", 5, "94105"), (stored.Address.HouseNumber, stored.Address.StreetName, stored.Address.City, (int)stored.Address.StateId, stored.Address.Zip));
    }

    [Fact]
    public void GetSecurityToken_WithWrongPassword_Throws401() {
        // A separate provider carries the wrong password, which keeps the shared scope's valid
        // login untouched.
        var provider = Wiring.Services(Url, password: "wrong").Resolve<IDiamondProvider>();

        var ex = Assert.Throws<DiamondApiException>(() => provider.GetSecurityToken());

        Assert.Equal(401, ex.StatusCode);
    }
}
