/*
 * Routes portal requests, each wrapped in a ServiceRequest, to the policy persistence layer for
 * policies, billing, documents, claims, payments, attachments, searches, quoting, endorsements and
 * cancellation; agency lookups go to the agency persistence and program lists to the catalog. Most
 * methods check their arguments first and throw argument exceptions straight to the caller, then
 * make their persistence calls inside a try block. There, any exception is logged and its message
 * added to the returned ServiceResponse rather than rethrown. Some flows depend on call order: the
 * card setups run save data, save token and set default in sequence, SaveRateIssue promotes the
 * quote to pending before saving it, and StartEndorsement may delete blocking quotes or images,
 * wait, and retry.
 */
using Diamond.Common.Objects.Policy;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Persistence;
using CysaRio.Ralrolor.Provider;
using CysaRio.Ralrolor.Services.Request;
using CysaRio.Ralrolor.Services.Response;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.Ralrolor.Services;

/// <summary>
/// Primary-constructor service whose fields capture the injected logger, policy persistence,
/// catalog and agency persistence; no other state is kept between calls.
/// </summary>
public class DiamondService(ILogger<DiamondService> logger, IDiamondPersistence diamondPersistence, CatalogService catalogService, IDiamondAgencyPersistence agencyPersistence) : IDiamondService {

    /// <summary>
    /// Public field holding the injected logger, used by every catch block below.
    /// </summary>
    public ILogger<DiamondService> logger = logger;

    /// <summary>
    /// Policy persistence that backs nearly every method here; only GetAgency uses
    /// agencyPersistence and only GetPrograms uses Lookup.
    /// </summary>
    IDiamondPersistence persistence = diamondPersistence;
    CatalogService Lookup = catalogService;
    private readonly IDiamondAgencyPersistence agencyPersistence = agencyPersistence;

    /// <summary>
    /// Returns the catalog's program list, or a new empty list when the catalog returns null, so
    /// RateQuote can run FirstOrDefault on it without a null check.
    /// </summary>
    public List<Program> GetPrograms() {
        var programs = Lookup.GetPrograms();
        return programs ?? [];
    }

    /// <summary>
    /// Fetches one policy by policy number, optionally from cache, and echoes the requested number
    /// back in the response.
    /// </summary>
    public ServiceResponse<GetPolicyResponse> GetPolicy(ServiceRequest<GetPolicyRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var policyNumber = request.RequestData.PolicyNumber;
        var fromCache = request.RequestData.FromCache;

        // The response starts with a non-null GetPolicyResponse so the properties below can be
        // assigned directly.
        var response = new ServiceResponse<GetPolicyResponse>(new GetPolicyResponse());

        try {
            response.ResponseData.Policy = this.persistence.GetPolicy(policyNumber, fromCache);
            // Reached only when GetPolicy returns without throwing; after a failure the number is
            // not copied and the response carries the error message instead.
            response.ResponseData.PolicyNumber = policyNumber;
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <inheritdoc/>
    public ServiceResponse<GetPolicyResponse> GetPolicyByImage(ServiceRequest<GetPolicyRequest> request) {
        // Throws ArgumentNullException when either the request or its RequestData is null, because
        // the null-conditional turns a null request into a null argument here.
        ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(request.RequestData));

        var diamondId = request.RequestData.DiamondId;
        var policyImageNumber = request.RequestData.PolicyImageNumber;
        var fromCache = request.RequestData.FromCache;

        var response = new ServiceResponse<GetPolicyResponse>(new GetPolicyResponse());

        try {
            // Looks the policy up by diamond id and image number rather than by policy number, so
            // the number has to be read from the result.
            response.ResponseData.Policy = persistence.GetPolicy(diamondId, policyImageNumber, fromCache);
            // When persistence returns no policy, PolicyNumber becomes an empty string rather than
            // null.
            response.ResponseData.PolicyNumber = response.ResponseData.Policy?.PolicyNumber ?? string.Empty;
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Only a zero id is rejected up front; a negative id passes to persistence, and any failure
    /// there becomes a response error.
    /// </summary>
    public ServiceResponse<BillingSummary> GetBillingSummary(ServiceRequest<int> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentOutOfRangeException.ThrowIfZero(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<BillingSummary>();

        var diamondId = request.RequestData;

        try {

            // The false argument is passed on to persistence unchanged.
            var result = persistence.GetBillingSummary(diamondId, false);
            // On a null result ResponseData keeps whatever the parameterless ServiceResponse
            // constructor gave it, and no error is added.
            if (result != null) {
                response.ResponseData = result;
            }
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Same as GetDocumentList except that 2 is passed as the second GetDocuments argument instead
    /// of relying on its default.
    /// </summary>
    public ServiceResponse<List<PolicyDocument>> GetAgencyDocumentList(ServiceRequest<int> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentOutOfRangeException.ThrowIfZero(request.RequestData, nameof(request.RequestData));

        // Starts with an empty list so a null or empty persistence result still returns an empty
        // list instead of null.
        var response = new ServiceResponse<List<PolicyDocument>>([]);

        try {
            var diamondId = request.RequestData;
            var result = persistence.GetDocuments(diamondId, 2);
            // IsNullOrEmpty is the helper extension from CysaRio.Helpers, covering both null and
            // empty lists.
            if (!result.IsNullOrEmpty()) {
                response.ResponseData = result;
            }
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Lists documents for the diamond id using GetDocuments with its default second argument; a
    /// zero id throws before the try block.
    /// </summary>
    public ServiceResponse<List<PolicyDocument>> GetDocumentList(ServiceRequest<int> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentOutOfRangeException.ThrowIfZero(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<List<PolicyDocument>>([]);

        try {

            var diamondId = request.RequestData;
            var result = persistence.GetDocuments(diamondId);
            if (!result.IsNullOrEmpty()) {
                response.ResponseData = result;
            }
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Finds the one PDF for a form number: lists documents, filters by form and optional image
    /// number, picks the newest, then downloads its bytes. Each early return sends the response
    /// back with FileData and FileName unset and no error added.
    /// </summary>
    public ServiceResponse<GetDocumentByFormNumberResponse> GetDocumentByFormNumber(ServiceRequest<GetDocumentByFormNumberRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<GetDocumentByFormNumberResponse>(new GetDocumentByFormNumberResponse());

        try {
            var policyId = request.RequestData.PolicyId;
            var formNumber = request.RequestData.FormNumber;
            var policyImageNumber = request.RequestData.PolicyImageNumber;
            // A PrintRecipient of 0 is replaced by 4 before the list is fetched; any other value
            // is passed through.
            var printRecipient = request.RequestData.PrintRecipient == 0 ? 4 : request.RequestData.PrintRecipient;

            var documents = this.persistence.GetDocuments(policyId, printRecipient);

            if (documents.IsNullOrEmpty()) {
                return response;
            }

            // RemoveAll changes the list returned by persistence in place, keeping only exact
            // matches on DiamondFormNumber.
            documents.RemoveAll(X => X.DiamondFormNumber != formNumber);
            if (documents.IsNullOrEmpty()) {
                return response;
            }

            // The image filter applies only for a positive image number; 0 or a negative value
            // keeps every image of that form.
            if (policyImageNumber > 0) {
                documents.RemoveAll(X => X.DiamondPolicyImageNumber != policyImageNumber);
            }

            if (documents.IsNullOrEmpty()) {
                return response;
            }

            // Highest image number wins, then latest DateAdded. Example: form entries at images 3
            // and 5 with no image filter pick image 5; with an image number of 3, two image-3
            // entries are narrowed to the one added last.
            var document = documents
                .OrderByDescending(X => X.DiamondPolicyImageNumber)
                .ThenByDescending(X => X.DateAdded)
                .FirstOrDefault();

            if (document is null) {
                return response;
            }

            // A null form number is sent as an empty string; the chosen document's ids, not the
            // request's, identify the file to download.
            var result = this.persistence.GetDocument(document.DiamondPolicyId, document.DiamondPolicyImageNumber, document.DiamondFormNumber ?? string.Empty);

            response.ResponseData.FileData = result;
            // Built from the request's values, so policy id 1234 and form ABC give the name "1234
            // ABC.pdf".
            response.ResponseData.FileName = $"{policyId} {formNumber}.pdf";
        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Passes the claim number through with only the request checked for null; an empty claim
    /// number reaches persistence.
    /// </summary>
    public ServiceResponse<Loss> LoadClaimInquiry(ServiceRequest<string> request) {
        ArgumentNullException.ThrowIfNull(request);
        var claimNumber = request.RequestData;
        var response = new ServiceResponse<Loss>();

        try {
            response.ResponseData = this.persistence.LoadClaimInquiry(claimNumber);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A null or empty claim number throws to the caller before the try block; persistence errors
    /// become response errors.
    /// </summary>
    public ServiceResponse<ClaimIdData> GetIdsFromClaimNumber(ServiceRequest<string> request) {
        ArgumentException.ThrowIfNullOrEmpty(request.RequestData);
        var claimNumber = request.RequestData;
        var response = new ServiceResponse<ClaimIdData>();

        try {
            response.ResponseData = this.persistence.GetIdsForClaimNumber(claimNumber);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// The response starts with an empty list, but the assignment below replaces it with whatever
    /// persistence returns.
    /// </summary>
    public ServiceResponse<List<Loss>> GetClaims(ServiceRequest<string> request) {
        ArgumentNullException.ThrowIfNull(request);

        var policyNumber = request.RequestData;
        var response = new ServiceResponse<List<Loss>>([]);

        try {
            response.ResponseData = this.persistence.GetClaims(policyNumber);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// All checks sit inside the try block, so a blank policy number or non-positive amount comes
    /// back as a response error rather than an exception.
    /// </summary>
    public ServiceResponse ApplyPayment(ServiceRequest<ApplyCashRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse();

        try {

            if (string.IsNullOrWhiteSpace(request.RequestData.PolicyNumber)) {
                throw new Exception("Unable to apply payment without policy number");
            }
            var policyNumber = request.RequestData.PolicyNumber ?? string.Empty;
            var amount = request.RequestData.CashAmount;

            // Zero and negative amounts are both refused, so 0.00 or -5 gives the "valid amount"
            // error and nothing is applied.
            if (amount <= decimal.Zero) {
                throw new Exception("Unable to make a payment without a valid amount.");
            }

            var method = request.RequestData.PaymentMethod;
            // A missing payment date falls back to DateTime.Today, the local date at midnight; a
            // supplied DateTimeOffset contributes only its DateTime part, with the offset dropped.
            var date = request.RequestData.PaymentDate?.DateTime ?? DateTime.Today;

            persistence.ApplyCash(policyNumber, amount, date, method);

        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Forwards the note fields to persistence without checking them here, so empty text or title
    /// is left for persistence to accept or reject.
    /// </summary>
    public ServiceResponse CreatePolicyNote(ServiceRequest<CreatePolicyNoteRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse();

        try {
            var diamondId = request.RequestData.PolicyId;
            var description = request.RequestData.Description;

            var isSticky = request.RequestData.IsSticky;
            var noteText = request.RequestData.NoteText;
            var title = request.RequestData.Title;

            persistence.CreatePolicyNote(diamondId, description, isSticky, noteText, title);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A null RequestData or FileData throws to the caller. The remaining checks run inside the try
    /// block, so any failure returns 0 plus an error message.
    /// </summary>
    public ServiceResponse<int> AttachFile(ServiceRequest<AttachFileRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData.FileData, nameof(request.RequestData.FileData));

        var policyId = request.RequestData.PolicyId;
        var claimControlId = request.RequestData.ClaimControlId;
        var policyImageNumber = request.RequestData.PolicyImageNumber;
        var fileDescription = request.RequestData.FileDescription;
        var fileName = request.RequestData.FileName;
        var fileData = request.RequestData.FileData;

        var response = new ServiceResponse<int>(0);

        try {

            // At least one id must be 1 or more: policy id 0 with claim control id 42 passes,
            // while both at 0 fail.
            if (policyId < 1 && claimControlId < 1) {
                throw new Exception("Policy Number or Claim Control Id is required.");
            }

            if (string.IsNullOrEmpty(fileDescription)) {
                throw new Exception("FileDescription cannot be empty");
            }

            if (string.IsNullOrEmpty(fileName)) {
                throw new Exception("FileName cannot be empty");
            }

            // Arrays shorter than 10 bytes count as empty, so a 9-byte upload gets the "cannot be
            // empty" error.
            if (fileData.Length < 10) {
                throw new Exception("FileData cannot be empty");
            }

            response.ResponseData = this.persistence.AttachFile(policyId, policyImageNumber, claimControlId, fileDescription, fileName, fileData);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Lists the attachments for a policy id and image number, passing both through unchecked.
    /// </summary>
    public ServiceResponse<List<Attachment>> GetAttachments(ServiceRequest<GetAttachmentsRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<List<Attachment>>();

        try {
            var policyId = request.RequestData.PolicyId;
            var imageNumber = request.RequestData.PolicyImageNumber;
            response.ResponseData = persistence.GetAttachments(policyId, imageNumber);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Returns metadata for one attachment id; GetAttachment below returns its bytes.
    /// </summary>
    public ServiceResponse<Attachment> GetAttachmentInfo(ServiceRequest<int> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<Attachment>();

        try {
            var attachmentId = request.RequestData;
            response.ResponseData = persistence.GetAttachmentInfo(attachmentId);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A null request or RequestData throws ArgumentNullException, and a search with neither a
    /// positive id nor a code throws a plain Exception; both happen outside the try block and reach
    /// the caller.
    /// </summary>
    public ServiceResponse<InsuranceOffice> GetAgency(ServiceRequest<GetAgencyRequestData> request) {
        ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(request));
        if (request.RequestData.AgencyId <= 0 && string.IsNullOrWhiteSpace(request.RequestData.AgencyCode)) {
            throw new Exception("No agency information was provided for search.");
        }

        var response = new ServiceResponse<InsuranceOffice>();

        try {
            var agencyId = request.RequestData.AgencyId;
            var agencyCode = request.RequestData.AgencyCode ?? string.Empty;
            // A positive id takes precedence over the code: id 5 with code X1 looks up by id,
            // while id 0 with code X1 looks up by code.
            if (agencyId > 0) {
                response.ResponseData = this.agencyPersistence.GetAgency(agencyId);
            } else {
                response.ResponseData = this.agencyPersistence.GetAgency(agencyCode);
            }
        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Returns an attachment's bytes; an id of 0 or less skips persistence and returns no data and
    /// no error.
    /// </summary>
    public ServiceResponse<byte[]> GetAttachment(ServiceRequest<int> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<byte[]>();

        try {
            var attachmentId = request.RequestData;
            if (attachmentId > 0) {
                response.ResponseData = persistence.GetAttachment(attachmentId);
            }
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Forwards name search criteria, result limit, cancelled-policy exclusion, partial matching
    /// and birth date to persistence after checking the names.
    /// </summary>
    public ServiceResponse<List<PolicySearchResult>> SearchByName(ServiceRequest<SearchByNameRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<List<PolicySearchResult>>([]);

        try {

            var firstName = request.RequestData.FirstName;
            var lastName = request.RequestData.LastName;
            var count = request.RequestData.MaximumResultCount;
            var excludeCancelledPolicies = request.RequestData.ExcludeCancelledPolicies;
            var partials = request.RequestData.AllowPartialMatches;
            var birthdate = request.RequestData.BirthDate;

            // Both names being null or empty is an error; one name alone is enough to search.
            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName)) {
                throw new Exception("Search by Name requires you specify a name.");
            }

            // A single-character first or last name is rejected, while an empty or missing one
            // passes this check.
            if (firstName?.Length == 1 || lastName?.Length == 1) {
                throw new Exception("Provided name must be greater than 1 character.");
            }

            response.ResponseData = this.persistence.SearchByName(firstName, lastName, count, excludeCancelledPolicies, partials, birthdate);
        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Only the first match is returned. A null or empty persistence result leaves ResponseData at
    /// its default with no error added.
    /// </summary>
    public ServiceResponse<PolicySearchResult> SearchByEmail(ServiceRequest<string> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<PolicySearchResult>();

        try {
            var emailAddress = request.RequestData;

            response.ResponseData = persistence.SearchByEmail(emailAddress)?.FirstOrDefault();
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<PolicySearchResult> SearchByPhone(ServiceRequest<string> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<PolicySearchResult>();

        try {
            var phone = request.RequestData;

            // The false argument is passed to persistence as given, and only the first matching
            // result is kept.
            response.ResponseData = persistence.SearchByPhoneNumber(phone, false)?.FirstOrDefault();
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<PolicySearchResult> SearchByPolicyNumber(ServiceRequest<string> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<PolicySearchResult>();

        try {
            var policyNumber = request.RequestData;

            // Passes 1, false and false to persistence as given, then keeps only the first result.
            response.ResponseData = persistence.SearchByPolicyNumber(policyNumber, 1, false, false)?.FirstOrDefault();
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Stores the card data, saves the token details, then marks the token as default, each step
    /// only after the one before succeeds. A false result throws into the catch, skipping later
    /// steps. Steps that already succeeded are not rolled back here.
    /// </summary>
    public ServiceResponse SetupRecurringRCCPPayment(ServiceRequest<SetupRecurringRCCPPaymentRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        var response = new ServiceResponse();

        try {
            var policyId = request.RequestData.PolicyId;
            var clientId = request.RequestData.ClientId;
            var imageNumber = request.RequestData.PolicyImageNumber;
            var token = request.RequestData.Token;
            var lastFour = request.RequestData.Last4;
            var expiration = request.RequestData.CardExpiration;
            var type = request.RequestData.CreditCardType;
            var firstName = request.RequestData.FirstName;
            var lastName = request.RequestData.LastName;

            // Unlike SaveCreditCardData below, nothing is validated before this call, so blank
            // tokens or zero ids reach persistence.
            if (!this.persistence.SaveCreditCardData(policyId, clientId, token)) {
                throw new Exception("Error saving credit card data to policy management system");
            }

            if (!persistence.SaveCreditCardToken(policyId, clientId, imageNumber, token, lastFour, expiration, type, firstName, lastName)) {
                throw new Exception("Error saving credit card token to policy management system");
            }

            if (!persistence.SetDefaultToken(policyId, clientId, token)) {
                throw new Exception("Error setting the default token in the policy management system");
            }

        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Saves bank details for automatic deductions; ResponseData stays at the int default of 0 when
    /// the call fails.
    /// </summary>
    public ServiceResponse<int> SetupRecurringEFTPayment(ServiceRequest<SetupRecurringEFTPaymentsRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<int>();

        try {
            var policyId = request.RequestData.PolicyId;
            var imageNumber = request.RequestData.PolicyImageNumber;
            var routingNumber = request.RequestData.RoutingNumber;
            var accountNumber = request.RequestData.AccountNumber;
            var deductionDay = request.RequestData.DeductionDay;
            var name = request.RequestData.NameOnAccount;
            var institution = request.RequestData.NameOfInstitution;

            // Returns the value from SavePolicyEFTInfo. The request's policy number is not sent.
            response.ResponseData = persistence.SavePolicyEFTInfo(policyId, imageNumber, routingNumber, accountNumber, institution, name, deductionDay);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Loads upcoming installment billing for a policy id and image number, passing both through
    /// unchecked.
    /// </summary>
    public ServiceResponse<BillingData> LoadFutureInstallments(ServiceRequest<LoadFutureInstallmentsRequest> request) {
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<BillingData>();

        try {
            var policyId = request.RequestData.PolicyId;
            var imageNumber = request.RequestData.PolicyImageNumber;

            response.ResponseData = persistence.LoadFutureInstallments(policyId, imageNumber);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Resolves the quote's program from the catalog and either rates it or only saves the rate,
    /// depending on QuoteType.
    /// </summary>
    public ServiceResponse<Quote> RateQuote(ServiceRequest<RateQuoteRequest> request) {

        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData.Quote, nameof(request.RequestData.Quote));

        var response = new ServiceResponse<Quote>();
        try {
            var quote = request.RequestData.Quote;

            // The null-forgiving operator only silences the compiler; an unknown ProgramId makes
            // the next line throw NullReferenceException, which the catch turns into a response
            // error for both quote types.
            var program = GetPrograms().FirstOrDefault(X => X.ProgramId == quote.ProgramId)!;

            var lob = program.LineOfBusiness;

            // A missing QuoteType is treated as SaveAndRate.
            var quoteType = request.RequestData.QuoteType ?? QuoteType.SaveAndRate;

            // SaveAndRate sends carrier, line of business and state from the program; any other
            // type calls SaveRate with the quote alone.
            if (quoteType == QuoteType.SaveAndRate) {
                response.ResponseData = persistence.Rate(quote, program.CarrierId, lob, program.State, quoteType);
            } else {
                response.ResponseData = persistence.SaveRate(quote);
            }

        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Submits the quote with the request's company and line of business ids, then returns the same
    /// quote instance from the request.
    /// </summary>
    public ServiceResponse<SubmitApplicationResponse> SubmitApplication(ServiceRequest<SubmitApplicationRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData.Quote, nameof(request.RequestData.Quote));

        var response = new ServiceResponse<SubmitApplicationResponse>(new SubmitApplicationResponse());
        try {
            var quote = request.RequestData.Quote;
            var companyId = request.RequestData.CompanyId;
            var lobId = request.RequestData.LobId;

            this.persistence.SubmitApplication(quote, companyId, lobId);

            response.ResponseData.Quote = quote;
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<IssueQuoteResponse> IssueQuote(ServiceRequest<IssueQuoteRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        // The "?? 0" turns a null RequestData into 0, so it fails this range check with
        // ArgumentOutOfRangeException instead of a NullReferenceException.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(request.RequestData?.DiamondPolicyId ?? 0, 0, nameof(request.RequestData.DiamondPolicyId));
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(request.RequestData?.DiamondPolicyImageNumber ?? 0, 0, nameof(request.RequestData.DiamondPolicyImageNumber));

        var response = new ServiceResponse<IssueQuoteResponse>(new IssueQuoteResponse());
        try {
            var diamondId = request.RequestData!.DiamondPolicyId;
            var policyImageNumber = request.RequestData.DiamondPolicyImageNumber;

            // Issues the given policy image, passing 0 and true to persistence as given, and
            // returns the resulting quote.
            var result = this.persistence.Issue(diamondId, policyImageNumber, 0, true);
            response.ResponseData.Quote = result;

        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Promotes the quote to pending before calling SaveRateIssue; if promotion throws, the
    /// save-rate-issue step is skipped and only the error is returned.
    /// </summary>
    public ServiceResponse<Quote> SaveRateIssue(ServiceRequest<SaveRateIssueRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData?.Quote, nameof(request.RequestData.Quote));

        var response = new ServiceResponse<Quote>();

        try {
            var quote = request.RequestData.Quote;
            this.persistence.PromoteQuoteToPending(quote.DiamondId, quote.DiamondPolicyImageNumber);
            response.ResponseData = this.persistence.SaveRateIssue(request.RequestData.Quote);
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<AcquirePendingImageResponse> AcquirePendingImage(ServiceRequest<AcquirePendingImageRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        // Both ids must be positive; a null RequestData becomes 0 through "??" and fails the first
        // check.
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(request.RequestData?.DiamondPolicyId ?? 0, 0, nameof(request.RequestData.DiamondPolicyId));
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(request.RequestData?.DiamondPolicyImageNumber ?? 0, 0, nameof(request.RequestData.DiamondPolicyImageNumber));

        var response = new ServiceResponse<AcquirePendingImageResponse>(new AcquirePendingImageResponse());

        try
        {
            var diamondId = request.RequestData.DiamondPolicyId; 
            var policyImageNumber = request.RequestData.DiamondPolicyImageNumber;

            var result = this.persistence.AcquirePendingImage(diamondId, policyImageNumber);
            response.ResponseData.Quote = result;

        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;

    }
    
    /// <summary>
    /// All checks sit outside the try block, so a zero id or a blank card field throws
    /// ArgumentException to the caller. The three persistence steps then run in the same order as
    /// in SetupRecurringRCCPPayment, with their own error messages.
    /// </summary>
    public ServiceResponse SaveCreditCardData(ServiceRequest<SaveCreditCardDataRequest> request) {
        ArgumentNullException.ThrowIfNull(request);
        // Policy id, client id and image number must each be at least 1.
        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.PolicyId, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.ClientId, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.PolicyImageNumber, 1);
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.Token, "Token");
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.LastFourDigits, "Last Four Digits");
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.ExpirationDate, "Expiration Date");
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.CardType, "Card Type");
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.CardholderFirstName, "First Name");
        ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.CardholderLastName, "Last Name");
        
        var policyId = request.RequestData.PolicyId;
        var clientId = request.RequestData.ClientId;
        var policyImageNumber = request.RequestData.PolicyImageNumber;
        var token = request.RequestData.Token;
        var last4 = request.RequestData.LastFourDigits;
        var expiration = request.RequestData.ExpirationDate;
        var cardType = request.RequestData.CardType;
        var firstName = request.RequestData.CardholderFirstName;
        var lastName = request.RequestData.CardholderLastName;
        
        var response = new ServiceResponse();

        try {

            // Each step returns a bool; false throws into the catch so the later steps are
            // skipped.
            if (!this.persistence.SaveCreditCardData(policyId, clientId, token)) {
                throw new Exception("Unable to save credit card data");
            }

            if (!this.persistence.SaveCreditCardToken(policyId, clientId, policyImageNumber, token, last4, expiration, cardType, firstName, lastName)) {
                throw new Exception("Unable to save the token to the credit card");
            }

            if(!this.persistence.SetDefaultToken(policyId, clientId, token)) {
                throw new Exception("Unable to set token as default");
            }


        }
        catch (Exception ex) {
            this.logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }
        
        return response;
    }

    /// <inheritdoc/>
    public ServiceResponse<Quote> StartEndorsement(ServiceRequest<StartEndorsementRequest> request) {
        // Starts an endorsement quote. When the policy system reports a blocking pending quote or
        // pending image and DeleteExistingQuote is set, it deletes the blocker, waits, and tries
        // once more.
        ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<Quote>();
        var diamondId = request.RequestData.DiamondId;
        var policyImageNumber = request.RequestData.PolicyImageNumber;
        var effectiveDate = request.RequestData.EffectiveDate;
        try {
            response.ResponseData = persistence.StartEndorsementQuote(diamondId, policyImageNumber, effectiveDate);
        }
        catch (DiamondApiException diamondApiException) {
            // Without DeleteExistingQuote the API error is simply returned as a response error.
            if (!request.RequestData.DeleteExistingQuote) {
                logger.LogError(diamondApiException, diamondApiException.Message);
                _ = response.AddError(diamondApiException.Message);
            }
            else try {
                // The error type is chosen by a case-insensitive, current-culture substring match
                // on the exception message.
                if (diamondApiException.Message.Contains("pending quote", StringComparison.CurrentCultureIgnoreCase)) {
                    // History entries with status "QT" are treated as the pending quotes to
                    // remove; a null history gives an empty list.
                    var pendingQuotes = persistence.GetPolicyHistory(diamondId)?.Where(X => X.Status == "QT").ToList() ?? [];
                    if (pendingQuotes.IsNullOrEmpty()) {
                        const string detailNote = "Unable to locate and remove existing pending quotes";
                        logger.LogError(detailNote);
                        _ = response.AddError(detailNote);
                    } else {
                        // Every matching entry is deleted by its own policy id and image number.
                        pendingQuotes.ForEach(history => {
                            persistence.DeleteQuote(history.PolicyId, history.PolicyImageNum);
                        });
                        // Blocks the calling thread for 15 seconds before retrying.
                        Thread.Sleep(15_000);
                    }
                    // Runs in both branches above, so even when no pending quotes were found the
                    // retry happens and the response may carry both an error and a quote.
                    response.ResponseData = persistence.StartEndorsementQuote(diamondId, policyImageNumber, effectiveDate);
                } else if (diamondApiException.Message.Contains("pending image", StringComparison.CurrentCultureIgnoreCase)) {
                    // Deletes the pending image for the diamond id, then waits 15 seconds before
                    // the retry.
                    persistence.DeletePendingImage(diamondId);
                    Thread.Sleep(15_000);
                    response.ResponseData = persistence.StartEndorsementQuote(diamondId, policyImageNumber, effectiveDate);
                }
                else {
                    logger.LogError(diamondApiException, diamondApiException.Message);
                    _ = response.AddError(diamondApiException.Message);
                }
            }
            catch (Exception retryException) {
                // A failed history lookup, delete or second start is returned as an error too.
                logger.LogError(retryException, retryException.Message);
                _ = response.AddError(retryException.Message);
            }
        }
        catch (Exception ex) {
            logger.LogError(ex, ex.Message);
            _ = response.AddError(ex.Message);
        }

        return response;
    }

    /// <inheritdoc/>
    public ServiceResponse<int> CancelPolicy(ServiceRequest<CancelPolicyRequest> request) {
        // The diamond id and image number must be at least 1. The effective date must not be
        // earlier than DateTimeOffset.UtcNow when checked, so a date one minute in the past throws
        // ArgumentOutOfRangeException to the caller.
        ArgumentNullException.ThrowIfNull(request?.RequestData, nameof(request.RequestData));

        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.DiamondId, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.PolicyImageNumber, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(request.RequestData.EffectiveDate, DateTimeOffset.UtcNow);

        var response = new ServiceResponse<int>();
        try {
            // Only the DateTime part of the effective date is sent, with the offset dropped; a
            // null reason becomes an empty string, and the int from persistence is returned as is.
            response.ResponseData = this.persistence.CancelPolicy(request.RequestData.DiamondId, request.RequestData.PolicyImageNumber, request.RequestData.EffectiveDate.DateTime, request.RequestData.Reason ?? string.Empty);
        }
        catch (Exception ex) {
            _ = response.AddError(ex.Message);
            this.logger.LogError(ex, ex.Message);
        }

        return response;
    }

}
