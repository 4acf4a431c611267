/*
 * Checks how IDiamondService handles requests that lack a required value or carry an out-of-range
 * one. Each test builds a request with one field broken, wraps it with a target-typed new(...),
 * and calls the service. It then asserts either the single error text in the response or the exact
 * exception type and its ParamName. Because the rows differ in one field only, each assertion pins
 * down which check fired.
 */
using CysaRio.Ralrolor.Services;
using CysaRio.Ralrolor.Services.Request;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Argument checks of IDiamondService: those before a try block throw, those inside it come back
/// as the response's only error. None of them reaches the policy system.
/// </summary>
public class DiamondServiceArgumentTests {

    /// <summary>
    /// Resolved for each test instance; xUnit builds a fresh class instance per test case, so no
    /// service state carries from one case to the next.
    /// </summary>
    readonly IDiamondService service = Wiring.Services().Resolve<IDiamondService>();

    /// <summary>
    /// A whitespace-only policy number counts as missing. An amount of zero or below is refused, so
    /// -0.01 fails with the same message as 0.
    /// </summary>
    [Theory]
    [InlineData(" ", 10, "Unable to apply payment without policy number")]
    [InlineData("CAA1000001", 0, "Unable to make a payment without a valid amount.")]
    [InlineData("CAA1000001", -0.01, "Unable to make a payment without a valid amount.")]
    public void ApplyPayment_ReturnsErrorForMissingPolicyNumberOrAmount(string policyNumber, decimal amount, string message) {
        var response = service.ApplyPayment(new(new ApplyCashRequest { PolicyNumber = policyNumber, CashAmount = amount }));

        // Assert.Single both proves that exactly one error came back and hands it over for the
        // text comparison.
        Assert.Equal(message, Assert.Single(response.Errors));
    }

    [Fact]
    public void AttachFile_ThrowsWithoutFileData() {
        // With FileData left unset the call throws ArgumentNullException rather than returning an
        // error, unlike the rows below, which always supply an array.
        Assert.Throws<ArgumentNullException>(() => service.AttachFile(new(new AttachFileRequest { PolicyId = 1, FileDescription = "d", FileName = "f.pdf" })));
    }

    /// <summary>
    /// Each row breaks one field: PolicyId 0, an empty description, an empty file name, or a 9-byte
    /// file. The last row shows that 9 bytes already count as empty, while the rows that pass this
    /// check use 10 bytes.
    /// </summary>
    [Theory]
    [InlineData(0, "d", "f.pdf", 10, "Policy Number or Claim Control Id is required.")]
    [InlineData(1, "", "f.pdf", 10, "FileDescription cannot be empty")]
    [InlineData(1, "d", "", 10, "FileName cannot be empty")]
    [InlineData(1, "d", "f.pdf", 9, "FileData cannot be empty")]
    public void AttachFile_ReturnsErrorForIncompleteRequest(int policyId, string description, string fileName, int size, string message) {
        var request = new AttachFileRequest { PolicyId = policyId, FileDescription = description, FileName = fileName, FileData = new byte[size] };

        var response = service.AttachFile(new(request));

        Assert.Equal(message, Assert.Single(response.Errors));
        // ResponseData stays 0, the id that means nothing was stored.
        Assert.Equal(0, response.ResponseData);
    }

    /// <summary>
    /// An empty first name with a null last name counts as no name at all. A single letter in
    /// either part is refused even when the other part is long.
    /// </summary>
    [Theory]
    [InlineData("", null, "Search by Name requires you specify a name.")]
    [InlineData("J", "Smith", "Provided name must be greater than 1 character.")]
    [InlineData("John", "S", "Provided name must be greater than 1 character.")]
    public void SearchByName_ReturnsErrorForMissingOrOneLetterName(string firstName, string lastName, string message) {
        var response = service.SearchByName(new(new SearchByNameRequest { FirstName = firstName, LastName = lastName }));

        Assert.Equal(message, Assert.Single(response.Errors));
    }

    /// <summary>
    /// Each row overwrites one property of an otherwise filled request. The id checks report the
    /// property path as ParamName, while the text checks report a spaced label. A null first name
    /// throws ArgumentNullException, whereas whitespace in the others throws ArgumentException.
    /// </summary>
    [Theory]
    [InlineData(nameof(SaveCreditCardDataRequest.PolicyId), 0, typeof(ArgumentOutOfRangeException), "request.RequestData.PolicyId")]
    [InlineData(nameof(SaveCreditCardDataRequest.ClientId), 0, typeof(ArgumentOutOfRangeException), "request.RequestData.ClientId")]
    [InlineData(nameof(SaveCreditCardDataRequest.PolicyImageNumber), 0, typeof(ArgumentOutOfRangeException), "request.RequestData.PolicyImageNumber")]
    [InlineData(nameof(SaveCreditCardDataRequest.Token), " ", typeof(ArgumentException), "Token")]
    [InlineData(nameof(SaveCreditCardDataRequest.LastFourDigits), " ", typeof(ArgumentException), "Last Four Digits")]
    [InlineData(nameof(SaveCreditCardDataRequest.ExpirationDate), " ", typeof(ArgumentException), "Expiration Date")]
    [InlineData(nameof(SaveCreditCardDataRequest.CardType), " ", typeof(ArgumentException), "Card Type")]
    [InlineData(nameof(SaveCreditCardDataRequest.CardholderFirstName), null, typeof(ArgumentNullException), "First Name")]
    [InlineData(nameof(SaveCreditCardDataRequest.CardholderLastName), " ", typeof(ArgumentException), "Last Name")]
    public void SaveCreditCardData_ThrowsForEachMissingField(string field, object value, Type exceptionType, string paramName) {
        // Baseline request; the row's property is overwritten afterwards through reflection, so
        // one theory covers every field.
        var request = new SaveCreditCardDataRequest {
            PolicyId = 1, ClientId = 1, Token = "tok", LastFourDigits = "1111", ExpirationDate = "12/30",
            CardType = "VISA", CardholderFirstName = "Ann", CardholderLastName = "Lee"
        };
        // GetProperty returns null for an unknown name, so a misspelt row would fail here. nameof
        // keeps the rows in step with the property names.
        typeof(SaveCreditCardDataRequest).GetProperty(field)!.SetValue(request, value);

        // Assert.Throws with a Type checks the exact type, not subclasses, so an
        // ArgumentNullException row cannot pass as ArgumentException. The cast works because both
        // derive from ArgumentException.
        var ex = (ArgumentException)Assert.Throws(exceptionType, () => service.SaveCreditCardData(new(request)));

        Assert.Equal(paramName, ex.ParamName);
    }

    [Fact]
    public void GetAgency_ThrowsWithoutIdOrCode() {
        // Assert.Throws<Exception> requires exactly the base Exception type, so a more specific
        // exception fails this test. An id of 0 and a whitespace code count as both missing.
        Assert.Throws<Exception>(() => service.GetAgency(new(new GetAgencyRequestData { AgencyId = 0, AgencyCode = " " })));
    }

    [Theory]
    [InlineData(0, 1, "DiamondPolicyId")]
    [InlineData(1, 0, "DiamondPolicyImageNumber")]
    public void IssueQuote_ThrowsForNonPositiveIds(int diamondId, int imageNumber, string paramName) {
        // Both ids must be positive; each row zeros one of them and checks which parameter name is
        // reported.
        var request = new IssueQuoteRequest { DiamondPolicyId = diamondId, DiamondPolicyImageNumber = imageNumber };

        var ex = Assert.Throws<ArgumentOutOfRangeException>(() => service.IssueQuote(new(request)));

        Assert.Equal(paramName, ex.ParamName);
    }

    [Theory]
    [InlineData(0, 1, 60, "request.RequestData.DiamondId")]
    [InlineData(1, 0, 60, "request.RequestData.PolicyImageNumber")]
    [InlineData(1, 1, -1, "request.RequestData.EffectiveDate")]
    public void CancelPolicy_ThrowsForBadIdsOrPastDate(int diamondId, int imageNumber, int minutesFromNow, string paramName) {
        // The date is set relative to the current clock, so +60 minutes lies in the future and
        // passes, while -1 minute is already past and is refused.
        var request = new CancelPolicyRequest { DiamondId = diamondId, PolicyImageNumber = imageNumber, EffectiveDate = DateTimeOffset.UtcNow.AddMinutes(minutesFromNow) };

        var ex = Assert.Throws<ArgumentOutOfRangeException>(() => service.CancelPolicy(new(request)));

        Assert.Equal(paramName, ex.ParamName);
    }
}
