/*
 * Sends each policy-system call as a JSON POST and hands the raw reply text back to the caller,
 * which parses it itself. Every call except the login gets its token from CurrentToken.
 * CurrentToken reads a static cache that all instances share, keyed by server and login, and logs
 * in again through GetSecurityToken when the cached token is missing or expired. The login call
 * carries LoginName and Password from DiamondOptions in place of a token. Most members block on
 * the async send, but GetAttachment and ReprintJob return its task, and failed replies are logged
 * with the call name and status code before the exception is thrown.
 */
using Diamond.Common.Enums;
using Diamond.Common.Enums.Billing;
using Diamond.Common.Objects;
using Diamond.Common.Objects.Policy;
using Diamond.Common.Objects.Printing;
using CysaRio.Ralrolor.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Collections.Concurrent;

namespace CysaRio.Ralrolor.Provider;

/// <summary>
/// Calls the policy system over REST: each member POSTs a <see cref="DiamondRequest{T}"/> to
/// {BaseUrl}/{Service}/{Method}, its RequestData carrying the call's parameters by name, and
/// returns the reply body. A reply that is not a success throws <see cref="DiamondApiException"/>.
/// </summary>
public class DiamondProvider : IDiamondProvider {
	/// <summary>
	/// Every request body is serialized with these settings, so the converter applies to the
	/// envelope and all parameters alike. Replies are not read through them: GetSecurityToken and
	/// CreatePolicyNote parse the reply with plain JObject.Parse.
	/// </summary>
	private static readonly JsonSerializerSettings settings = new() { Converters = { new NewInsDateConverter() } };

	/// <summary>
	/// Tokens by server and login, shared by every provider instance and reused until they expire.
	/// </summary>
	private static readonly ConcurrentDictionary<string, TrustedSecurityToken> tokens = new();

	/// <summary>
	/// Read once from IOptions.Value, so the base URL and login used for the client and the token
	/// key are the ones present when this instance was built.
	/// </summary>
	private readonly DiamondOptions options;
	private readonly ILogger<DiamondProvider> logger;
	/// <summary>
	/// Bound to BaseUrl once, so each request only names the relative path "{service}/{method}".
	/// </summary>
	private readonly RestClient client;

	public DiamondProvider(IOptions<DiamondOptions> options, ILogger<DiamondProvider> logger) {
		this.options = options.Value;
		this.logger = logger;
		client = new RestClient(this.options.BaseUrl);
	}

	/// <summary>
	/// Keys the shared token cache. Providers pointing at the same server with the same login reuse
	/// one token, while a different server or login gets its own entry: BaseUrl X with login Y
	/// gives the key "X|Y".
	/// </summary>
	private string TokenKey => $"{options.BaseUrl}|{options.LoginName}";

	/// <summary>
	/// Builds the envelope, sends it and returns the body on success. The login flag decides
	/// between credentials and a token, and only GetSecurityToken sets it, which keeps token
	/// renewal from calling back into itself.
	/// </summary>
	private async Task<string> SendAsync(string service, string method, object requestData, bool login = false) {
		var body = new DiamondRequest<object> { RequestData = requestData };
		if (login) {
			body.LoginName = options.LoginName;
			body.Password = options.Password;
		} else {
			// May block here on a login round trip before this request is sent, when the cache
			// holds no usable token for this server and login.
			body.DiamondTrustedSecurityToken = CurrentToken();
		}

		// Members with no parameters pass null as requestData. The anonymous objects built by the
		// other members become RequestData, so their property names are the parameter names the
		// server sees.
		RestRequest request = RestRequestBuilder.Builder
			.Url($"{service}/{method}")
			.Method(Method.Post)
			.AddJson(JsonConvert.SerializeObject(body, settings));
		// RestSharp reports HTTP and transport failures through the response rather than by
		// throwing, which is why IsSuccessful is checked before Content is used.
		var response = await client.ExecuteAsync(request);
		if (!response.IsSuccessful) {
			// Falls back to ErrorMessage when there is no body, as on a connection failure. Such a
			// failure has no HTTP status, so 0 is what ends up in the log property and in the
			// exception.
			var text = response.Content ?? response.ErrorMessage;
			// Logged before throwing so the call name, status code and any transport exception are
			// recorded even if the caller swallows the DiamondApiException.
			logger.Log(LogLevel.Error, default, new MyLogEvent($"Policy system call {service}/{method} failed: {text}")
				.WithProperty("Call", method)
				.WithProperty("StatusCode", (int)response.StatusCode), response.ErrorException, MyLogEvent.Formatter);
			throw new DiamondApiException((int)response.StatusCode, text);
		}
		return response.Content;
	}

	/// <summary>
	/// Blocks the calling thread until the reply arrives. GetAwaiter().GetResult() rethrows the
	/// DiamondApiException itself rather than wrapping it in an AggregateException.
	/// </summary>
	private string Send(string service, string method, object requestData) => SendAsync(service, method, requestData).GetAwaiter().GetResult();

	/// <summary>
	/// A token is renewed when its ExpirationDate is at or before the current UTC time; with expiry
	/// 10:00:00 and now 10:00:00 a new login is made. There is no margin, so a token accepted here
	/// can still expire before the server receives the request. Two calls that both miss at once
	/// each log in, and the later token replaces the earlier one in the cache.
	/// </summary>
	private string CurrentToken() {
		if (!tokens.TryGetValue(TokenKey, out var token) || token.ExpirationDate <= DateTimeOffset.UtcNow) {
			return GetSecurityToken();
		}
		return token.Token;
	}

	/// <summary>
	/// Always logs in, whatever the cache holds. It stores the token found under ResponseData for
	/// later calls and returns the token text.
	/// </summary>
	public string GetSecurityToken() {
		var reply = SendAsync("LoginService", nameof(GetSecurityToken), null, login: true).GetAwaiter().GetResult();
		var token = JObject.Parse(reply)["ResponseData"].ToObject<TrustedSecurityToken>();
		tokens[TokenKey] = token;
		return token.Token;
	}

	/// <summary>
	/// Parameter names, including the snake_case and mixed-case ones here and below, are copied
	/// into the JSON as written. Renaming a C# parameter renames the value the server receives.
	/// </summary>
	public string AcquirePendingImage(int policy_id, int policyimage_num) => Send("PolicyService", nameof(AcquirePendingImage), new { policy_id, policyimage_num });
	public string AddAdditionalInterest(string name, string address, string unitNumber, string city, int stateId, string zip) => Send("AdditionalInterestService", nameof(AddAdditionalInterest), new { name, address, unitNumber, city, stateId, zip });
	public string ApplyCash(int diamondId, decimal amount, DateTime checkDate, string checkNumber, int eFTAccountId, BillingCashInSource cashInSource, bool confirmPayment = false) => Send("BillingService", nameof(ApplyCash), new { diamondId, amount, checkDate, checkNumber, eFTAccountId, cashInSource, confirmPayment });
	public string AttachFile(int policyId, int policyImageNumber, string fileDescription, string fileName, string fileData, int claimControlId) => Send("AttachmentService", nameof(AttachFile), new { policyId, policyImageNumber, fileDescription, fileName, fileData, claimControlId });
	public string CreateMultipleShortPreviewInvoices(Image image, bool includeCurrentPayPlanOnly) => Send("BillingService", nameof(CreateMultipleShortPreviewInvoices), new { image, includeCurrentPayPlanOnly });
	/// <summary>
	/// The only member that interprets its reply. It returns the Success flag under ResponseData
	/// and gives false when either level is missing, while failed HTTP calls still throw from Send.
	/// </summary>
	public bool CreatePolicyNote(int policyId, string description, bool isSticky, string noteText, string title) =>
		JObject.Parse(Send("NotesService", nameof(CreatePolicyNote), new { policyId, description, isSticky, noteText, title }))["ResponseData"]?["Success"]?.Value<bool>() ?? false;
	public string CreateWorkflowForPolicy(int policyId, int policyImageNumber, string message, int queueId) => Send("WorkflowService", nameof(CreateWorkflowForPolicy), new { policyId, policyImageNumber, message, queueId });
	/// <summary>
	/// The underscore-prefixed parameter name is also the JSON property name sent to the server.
	/// </summary>
	public string DeleteAdditionalInterest(AdditionalInterestList _DiamondAdditionalInterestObj) => Send("AdditionalInterestService", nameof(DeleteAdditionalInterest), new { _DiamondAdditionalInterestObj });
	public string DeletePendingImage(int policyId) => Send("PolicyService", nameof(DeletePendingImage), new { policyId });
	public string DeleteQuote(int policyId, int policyImageNumber) => Send("PolicyService", nameof(DeleteQuote), new { policyId, policyImageNumber });
	public string GetAccountBalance(int diamondPolicyId) => Send("BillingService", nameof(GetAccountBalance), new { diamondPolicyId });
	public string GetAccountInfo(int diamondPolicyId) => Send("BillingService", nameof(GetAccountInfo), new { diamondPolicyId });
	public string GetAdditionalInterest(int additionalInterestListId) => Send("AdditionalInterestService", nameof(GetAdditionalInterest), new { additionalInterestListId });
	/// <summary>
	/// The only member whose server method differs from its C# name. This overload of
	/// GetAdditionalInterest posts to LookupAdditionalInterest.
	/// </summary>
	public string GetAdditionalInterest(string city, int stateId, string zip, string name) => Send("AdditionalInterestService", "LookupAdditionalInterest", new { city, stateId, zip, name });
	public string GetAgencyData(string agencyCode) => Send("AdministrationService", nameof(GetAgencyData), new { agencyCode });
	public string GetAgencyIdByAgencyCode(string agencyCode) => Send("AdministrationService", nameof(GetAgencyIdByAgencyCode), new { agencyCode });
	/// <summary>
	/// Returns the send task without blocking, as ReprintJob does, so a failed reply surfaces as
	/// DiamondApiException only when the task is awaited.
	/// </summary>
	public Task<string> GetAttachment(int attachmentId) => SendAsync("AttachmentService", nameof(GetAttachment), new { attachmentId });
	public string GetAttachmentInfo(int attachmentId) => Send("AttachmentService", nameof(GetAttachmentInfo), new { attachmentId });
	public string GetAttachments(int policyId, int policyImageNumber) => Send("AttachmentService", nameof(GetAttachments), new { policyId, policyImageNumber });
	public string GetBillingFutures(int policyId) => Send("BillingService", nameof(GetBillingFutures), new { policyId });
	public string GetNewPolicyOrQuoteNumber(DateTime effDate, int companyId, int stateId, int lobId, int transTypeId, bool isQuote = false) => Send("PolicyService", nameof(GetNewPolicyOrQuoteNumber), new { effDate, companyId, stateId, lobId, transTypeId, isQuote });
	public string GetPolicyEftInfo(int policyId) => Send("BillingService", nameof(GetPolicyEftInfo), new { policyId });
	public string GetPolicyHistory(int diamondPolicyId) => Send("PolicyService", nameof(GetPolicyHistory), new { diamondPolicyId });
	public string GetPolicyNotes(int policyId) => Send("NotesService", nameof(GetPolicyNotes), new { policyId });
	public string GetPolicyIdNumForClaimControlId(int claimControlId) => Send("ClaimsService", nameof(GetPolicyIdNumForClaimControlId), new { claimControlId });
	/// <summary>
	/// No parameters, so the envelope is sent with a null RequestData, as with GetSystemDate.
	/// </summary>
	public string GetSystemData() => Send("UtilityService", nameof(GetSystemData), null);
	public string GetSystemDate() => Send("UtilityService", nameof(GetSystemDate), null);
	public string GetVersionData(int versionId) => Send("UtilityService", nameof(GetVersionData), new { versionId });
	public string Issue(Image image, int userId = 0, bool IsRate = true) => Send("PolicyService", nameof(Issue), new { image, userId, IsRate });
	public string LoadAgency(int agencyId) => Send("AdministrationService", nameof(LoadAgency), new { agencyId });
	public string LoadBilling(int policyId) => Send("BillingService", nameof(LoadBilling), new { policyId });
	public string LoadBillingSummary(int policyId) => Send("BillingService", nameof(LoadBillingSummary), new { policyId });
	public string LoadClaimControlVehicles(int claimControlId) => Send("ClaimsService", nameof(LoadClaimControlVehicles), new { claimControlId });
	public string LoadClaimDetailInfo(int claimControlId, string claimNumber) => Send("ClaimsService", nameof(LoadClaimDetailInfo), new { claimControlId, claimNumber });
	public string LoadClaimForId(int policyId, int policyImageNumber, int claimControlId) => Send("ClaimsService", nameof(LoadClaimForId), new { policyId, policyImageNumber, claimControlId });
	public string LoadClaimInquiry(string claimNumber) => Send("ClaimsService", nameof(LoadClaimInquiry), new { claimNumber });
	public string LoadClaimList(string policyNumber) => Send("ClaimsService", nameof(LoadClaimList), new { policyNumber });
	public string LoadCustomerAndPaymentProfiles(int PolicyID, int ClientID) => Send("CreditCardService", nameof(LoadCustomerAndPaymentProfiles), new { PolicyID, ClientID });
	public string LoadEFTInformation(int PolicyID) => Send("BillingService", nameof(LoadEFTInformation), new { PolicyID });
	public string LoadFutureInstallmentAmount(Image image) => Send("BillingService", nameof(LoadFutureInstallmentAmount), new { image });
	public string LoadImage(int diamondPolicyId, int endorsementId) => Send("PolicyService", nameof(LoadImage), new { diamondPolicyId, endorsementId });
	public string LoadPrintHistory(int policyId, int policyImageNumber) => Send("PrintingService", nameof(LoadPrintHistory), new { policyId, policyImageNumber });
	public string MakePayment(string policyNumber, decimal amount) => Send("BillingService", nameof(MakePayment), new { policyNumber, amount });
	public string PromoteQuoteToPending(int policyId, int policyImageNumber) => Send("PolicyService", nameof(PromoteQuoteToPending), new { policyId, policyImageNumber });
	public string QueryForPolicyNumber(string policyNumber, bool viewableOnly = true) => Send("PolicyService", nameof(QueryForPolicyNumber), new { policyNumber, viewableOnly });
	public string RateOnly(Image image, int companyId, int stateId, int lobId, TransType trans_type_id, DateTime effectiveDate) => Send("PolicyService", nameof(RateOnly), new { image, companyId, stateId, lobId, trans_type_id, effectiveDate });
	public Task<string> ReprintJob(int policyId, int policyImageNumber, InsCollection<PrintForm> printForms) => SendAsync("PrintingService", nameof(ReprintJob), new { policyId, policyImageNumber, printForms });
	public string SaveCreditCardData(int policyId, int ClientID, string PaymentProfileId) => Send("BillingService", nameof(SaveCreditCardData), new { policyId, ClientID, PaymentProfileId });
	public string SaveCreditCardToken(int Policyid, int PolicyImageNum, int clientID, string Token, string ccLast4, string cardExpire, int cardTypeId, string Firstname, string Lastname) => Send("CreditCardService", nameof(SaveCreditCardToken), new { Policyid, PolicyImageNum, clientID, Token, ccLast4, cardExpire, cardTypeId, Firstname, Lastname });
	public string SavePolicyEFTInfo(int policyId, int policyImageNumber, string routingNumber, string accountNumber, string nameOfInstitution, string nameOnAccount, int deductionDay, int eftAccountId = 0) => Send("BillingService", nameof(SavePolicyEFTInfo), new { policyId, policyImageNumber, routingNumber, accountNumber, nameOfInstitution, nameOnAccount, deductionDay, eftAccountId });
	public string SaveRate(Image image) => Send("PolicyService", nameof(SaveRate), new { image });
	public string SaveRateIssue(Image image, bool outOfSequence = false) => Send("PolicyService", nameof(SaveRateIssue), new { image, outOfSequence });
	public string SearchByEmail(string email) => Send("PolicyService", nameof(SearchByEmail), new { email });
	public string SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches, DateTime? birthDate) => Send("PolicyService", nameof(SearchByName), new { firstName, lastName, maximumResultCount, excludeCancelledPolicies, allowPartialMatches, birthDate });
	/// <summary>
	/// Forwards a null birth date, so both overloads send the same set of parameters with birthDate
	/// left empty.
	/// </summary>
	public string SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches) => SearchByName(firstName, lastName, maximumResultCount, excludeCancelledPolicies, allowPartialMatches, null);
	public string SearchByPhoneNumber(string phoneNumber, bool excludeCancelledPolicies, bool allowPartialMatches) => Send("PolicyService", nameof(SearchByPhoneNumber), new { phoneNumber, excludeCancelledPolicies, allowPartialMatches });
	public string SearchByPolicyNumber(string policyNumber, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches) => Send("PolicyService", nameof(SearchByPolicyNumber), new { policyNumber, maximumResultCount, excludeCancelledPolicies, allowPartialMatches });
	public string SetDefaultToken(int ClientID, int policyId, string Token) => Send("CreditCardService", nameof(SetDefaultToken), new { ClientID, policyId, Token });
	public string SubmitApplication(Image image, int companyId, int lobId, int stateId) => Send("PolicyService", nameof(SubmitApplication), new { image, companyId, lobId, stateId });
	/// <summary>
	/// Omitted optional arguments are still sent, carrying the default values shown here, because
	/// the anonymous object always includes every parameter.
	/// </summary>
	public string SubmitTransaction(int policyId, int policyImageNumber, DateTime effectiveDate, TransType transaction_type = TransType.Endorsement, TransSource transaction_source = TransSource.Agency, int transactionReasonId = 10002, string transactionRemarks = "", bool isQuote = false) => Send("TransactionService", nameof(SubmitTransaction), new { policyId, policyImageNumber, effectiveDate, transaction_type, transaction_source, transactionReasonId, transactionRemarks, isQuote });
	public string UpdateAdditionalInterest(AdditionalInterestList _DiamondAdditionalInterestObj, string name, string address, string unitNumber, string city, int stateId, string zip) => Send("AdditionalInterestService", nameof(UpdateAdditionalInterest), new { _DiamondAdditionalInterestObj, name, address, unitNumber, city, stateId, zip });
	public string GetIdsForClaimNumber(string claimNumber) => Send("ClaimsService", nameof(GetIdsForClaimNumber), new { claimNumber });
}
