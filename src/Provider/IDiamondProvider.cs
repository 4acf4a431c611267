/*
 * Declares the low-level calls into the Diamond system. It covers the same ground as
 * IDiamondPersistence, plus steps such as security tokens, invoice previews, print history,
 * reprinting, claim vehicles and transaction submission. Every member returns a string except
 * CreatePolicyNote, which returns bool, and GetAttachment and ReprintJob, which return
 * Task<string> and are asynchronous. Inputs are ids, plain values, or Diamond objects and enums
 * such as Image, AdditionalInterestList and TransType. No framework Quote types appear here.
 */
using Diamond.Common.Enums;
using Diamond.Common.Enums.Billing;
using Diamond.Common.Objects;
using Diamond.Common.Objects.Claims;
using Diamond.Common.Objects.Policy;
using Diamond.Common.Objects.Policy.Agency;
using Diamond.Common.Objects.Printing;
using System;
using System.Threading.Tasks;

namespace CysaRio.Ralrolor.Provider
{
    public interface IDiamondProvider
    {
        string AcquirePendingImage(int policy_id, int policyimage_num);
        string AddAdditionalInterest(string name, string address, string unitNumber, string city, int stateId, string zip);
        /// <summary>
        /// confirmPayment defaults to false. The payment source is a Diamond BillingCashInSource
        /// plus an EFT account id, not the PaymentMethods enum.
        /// </summary>
        string ApplyCash(int diamondId, decimal amount, DateTime checkDate, string checkNumber, int eFTAccountId, BillingCashInSource cashInSource, bool confirmPayment = false);
        /// <summary>
        /// fileData is a string here, and claimControlId comes last, unlike
        /// IDiamondPersistence.AttachFile.
        /// </summary>
        string AttachFile(int policyId, int policyImageNumber, string fileDescription, string fileName, string fileData, int claimControlId);
        string CreateMultipleShortPreviewInvoices(Image image, bool includeCurrentPayPlanOnly);
        bool CreatePolicyNote(int policyId, string description, bool isSticky, string noteText, string title);
        string CreateWorkflowForPolicy(int policyId, int policyImageNumber, string message, int queueId);
        string DeleteAdditionalInterest(AdditionalInterestList _DiamondAdditionalInterestObj);
        string DeletePendingImage(int policyId);
        string DeleteQuote(int policyId, int policyImageNumber);
        string GetAccountBalance(int diamondPolicyId);
        string GetAccountInfo(int diamondPolicyId);
        string GetAdditionalInterest(int additionalInterestListId);
        string GetAdditionalInterest(string city, int stateId, string zip, string name);
        string GetAgencyData(string agencyCode);
        string GetAgencyIdByAgencyCode(string agencyCode);
        Task<string> GetAttachment(int attachmentId);
        string GetAttachmentInfo(int attachmentId);
        string GetAttachments(int policyId, int policyImageNumber);
        string GetBillingFutures(int policyId);
        /// <summary>
        /// isQuote defaults to false; pass true when a quote number is wanted.
        /// </summary>
        string GetNewPolicyOrQuoteNumber(DateTime effDate, int companyId, int stateId, int lobId, int transTypeId, bool isQuote = false);
        string GetPolicyEftInfo(int policyId);
        string GetPolicyHistory(int diamondPolicyId);
        string GetPolicyNotes(int policyId);
        string GetPolicyIdNumForClaimControlId(int claimControlId);
        string GetSecurityToken();
        string GetSystemData();
        string GetSystemDate();
        string GetVersionData(int versionId);
        string Issue(Image image, int userId = 0, bool IsRate = true);
        string LoadAgency(int agencyId);
        string LoadBilling(int policyId);
        string LoadBillingSummary(int policyId);
        string LoadClaimControlVehicles(int claimControlId);
        string LoadClaimDetailInfo(int claimControlId, string claimNumber);
        string LoadClaimForId(int policyId, int policyImageNumber, int claimControlId);
        string LoadClaimInquiry(string claimNumber);
        string LoadClaimList(string policyNumber);
        string LoadCustomerAndPaymentProfiles(int PolicyID, int ClientID);
        string LoadEFTInformation(int PolicyID);
        string LoadFutureInstallmentAmount(Image image);
        string LoadImage(int diamondPolicyId, int endorsementId);
        string LoadPrintHistory(int policyId, int policyImageNumber);
        string MakePayment(string policyNumber, decimal amount);
        string PromoteQuoteToPending(int policyId, int policyImageNumber);
        string QueryForPolicyNumber(string policyNumber, bool viewableOnly = true);
        /// <summary>
        /// Takes the transaction as a Diamond TransType along with company, state and line ids and
        /// an effective date, where IDiamondPersistence.Rate takes a state string and a QuoteType.
        /// </summary>
        string RateOnly(Image image, int companyId, int stateId, int lobId, TransType trans_type_id, DateTime effectiveDate);
        Task<string> ReprintJob(int policyId, int policyImageNumber, InsCollection<PrintForm> printForms);
        string SaveCreditCardData(int policyId, int ClientID, string PaymentProfileId);
        /// <summary>
        /// The image number comes before the client id and the card type is an int id, the reverse
        /// of IDiamondPersistence.SaveCreditCardToken.
        /// </summary>
        string SaveCreditCardToken(int Policyid, int PolicyImageNum, int clientID, string Token, string ccLast4, string cardExpire, int cardTypeId, string Firstname, string Lastname);
        /// <summary>
        /// eftAccountId is optional and defaults to 0; IDiamondPersistence.SavePolicyEFTInfo has no
        /// such parameter.
        /// </summary>
        string SavePolicyEFTInfo(int policyId, int policyImageNumber, string routingNumber, string accountNumber, string nameOfInstitution, string nameOnAccount, int deductionDay,int eftAccountId=0);
        string SaveRate(Image image);
        string SaveRateIssue(Image image, bool outOfSequence = false);
        string SearchByEmail(string email);
        string SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches, DateTime? birthDate);
        string SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches);
        /// <summary>
        /// Takes an excludeCancelledPolicies flag that IDiamondPersistence.SearchByPhoneNumber does
        /// not expose.
        /// </summary>
        string SearchByPhoneNumber(string phoneNumber, bool excludeCancelledPolicies, bool allowPartialMatches);
        string SearchByPolicyNumber(string policyNumber, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches);
        /// <summary>
        /// The client id comes first here, while IDiamondPersistence.SetDefaultToken puts the
        /// policy id first.
        /// </summary>
        string SetDefaultToken(int ClientID, int policyId, string Token);
        /// <summary>
        /// Needs a stateId in addition to the company and line ids.
        /// </summary>
        string SubmitApplication(Image image, int companyId, int lobId, int stateId);
        /// <summary>
        /// Called with only the first three arguments, this submits an endorsement from the agency
        /// source with transaction reason 10002, empty remarks and isQuote false.
        /// </summary>
        string SubmitTransaction(int policyId, int policyImageNumber, DateTime effectiveDate, TransType transaction_type = TransType.Endorsement, TransSource transaction_source = TransSource.Agency, int transactionReasonId = 10002, string transactionRemarks = "", bool isQuote = false);
        string UpdateAdditionalInterest(AdditionalInterestList _DiamondAdditionalInterestObj, string name, string address, string unitNumber, string city, int stateId, string zip);
        string GetIdsForClaimNumber(string claimNumber);
    }
}
