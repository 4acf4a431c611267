/*
 * Declares typed policy operations over the Diamond system: searches, policy and image reads,
 * quoting, rating, issuing, endorsements, cancellation, billing, payments, documents, attachments,
 * notes and claims. Results come back as framework entities such as Quote and Loss, as this
 * project's entities, or as raw Diamond Policy types through the DiamondPolicy alias, where
 * IDiamondProvider returns strings instead. Many operations come as overloads keyed either by
 * Diamond policy id, often with an image number, or by policy number.
 */
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Enums;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System;
using System.Collections.Generic;
using DiamondPolicy = Diamond.Common.Objects.Policy;

namespace CysaRio.Ralrolor.Persistence
{
    public interface IDiamondPersistence
    {
        Quote AcquirePendingImage(int diamondPolicyId, int policyImageNumber);
        /// <summary>
        /// This overload works by Diamond policy id and adds a tryingAgain flag; the next one works
        /// by policy number. Both take a PaymentMethods value, where IDiamondProvider.ApplyCash
        /// takes an EFT account id and a BillingCashInSource.
        /// </summary>
        void ApplyCash(int diamondId, decimal amount, DateTime paymentDate, PaymentMethods method, string checkNumber = "", bool tryingAgain = false);
        void ApplyCash(string policyNumber, decimal amount, DateTime paymentDate, PaymentMethods method, string checkNumber = "");
        /// <summary>
        /// File data arrives as bytes and claimControlId comes third. IDiamondProvider.AttachFile
        /// takes the data as a string and claimControlId last, so arguments must be reordered
        /// between the two.
        /// </summary>
        int AttachFile(int policyId, int policyImageNumber, int claimControlId, string fileDescription, string fileName, byte[] fileData);
        int CancelPolicy(int diamondId, int policyImageNumber, DateTime effectiveDate, string remarks = "", string reference = "");
        Quote ConvertImageToQuote(DiamondPolicy.Image image, bool persistAgency = true);
        void CreatePolicyNote(int policyId, string description, bool isSticky, string noteText, string title);
        void CreatePolicyNote(string policyNumber, string description, bool isSticky, string noteText, string title);
        void CreateWorkflowForPolicy(int policyId, int policyImageNumber, string message, int queueId);
        void DeletePendingImage(int policyId);
        void DeleteQuote(int policyId, int policyImageNum);
        AdditionalInterest GetAdditionalInterest(AdditionalInterest interest);
        byte[] GetAttachment(int attachmentId);
        Attachment GetAttachmentInfo(int attachmentId);
        List<Attachment> GetAttachments(int policyId, int policyImageNumber);
        BillingSummary GetBillingSummary(int policyId, bool skipCache = false);
        List<Loss> GetClaims(string policyNumber);
        int GetCompanyStateLobId(int companyId, int stateId, int lobId);
        byte[] GetDocument(int diamondPolicyId, int diamondPolicyImageNumber, string formNumber);
        List<PolicyDocument> GetDocuments(int policyId);
        List<PolicyDocument> GetDocuments(int policyId, int recipientTypeId);
        ClaimIdData GetIdsForClaimNumber(string claimNumber);
        /// <summary>
        /// This id-based overload needs fromCache passed explicitly, while the policy-number
        /// overload below defaults it to true.
        /// </summary>
        Quote GetPolicy(int policyId, int policyImageNumber, bool fromCache);
        Quote GetPolicy(string policyNumber, bool fromCache = true);
        List<DiamondPolicy.History> GetPolicyHistory(int diamondPolicyId);
        int GetPolicyIdNumForClaimControlId(int claimControlId);
        DiamondPolicy.Image GetPolicyImage(int policyId, int policyImageNumber);
        DiamondPolicy.Image GetPolicyImage(string policyNumber);
        List<PolicyNotes> GetPolicyNotes(int policyId);
        DiamondSystemData GetSystemData();
        DateTime? GetSystemDate();
        DiamondVersionData GetVersionData(int versionId);
        int GetVersionId(int companyId, int lobId, DateTime policyEffectiveDate);
        Quote Issue(int policyId, int policyImageNumber, int userId = 0, bool IsRate = true);
        Loss LoadClaimDetailInfo(int claimControlid, string claimNumber);
        Loss LoadClaimInquiry(string claimNumber);
        /// <summary>
        /// LoadCustomerAndPaymentProfiles and MakePayment return object, so callers must cast to
        /// whatever the implementation produces.
        /// </summary>
        object LoadCustomerAndPaymentProfiles(int policyID, int clientID);
        BankAccount LoadEFTInformation(int policyId);
        BankAccount LoadEFTInformation(string PolicyNumber);
        BillingData LoadFutureInstallments(int policyId, int policyImageNumber);
        object MakePayment(string policyNumber, decimal amount);
        void PromoteQuoteToPending(int diamondId, int policyImageNumber);
        List<DiamondPolicy.QuickLookup> QueryForPolicyNumber(string policyNumber, bool viewableOnly = true);
        Quote Rate(Quote quote, int carrierId, int lineOfBusiness, string state, QuoteType transactionType);
        bool SaveCreditCardData(int policyId, int clientId, string Token);
        /// <summary>
        /// Here the client id comes before the image number and the card type is a string.
        /// IDiamondProvider.SaveCreditCardToken reverses that order and takes an int card type id,
        /// and the leading ids are all int, so a swap still compiles.
        /// </summary>
        bool SaveCreditCardToken(int policyId, int clientId, int policyImageNumber, string Token, string ccLast4, string cardExpire, string cardType, string firstName, string lastName);
        int SavePolicyEFTInfo(int policyId, int policyImageNumber, string routingNumber, string accountNumber, string nameOfInstitution, string nameOnAccount, int deductionDay);
        Quote SaveRate(Quote quote);
        Quote SaveRateIssue(Quote quote);
        List<PolicySearchResult> SearchByEmail(string email);
        List<PolicySearchResult> SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches, DateTime? birthDate);
        List<PolicySearchResult> SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches);
        /// <summary>
        /// Unlike IDiamondProvider.SearchByPhoneNumber, this method has no excludeCancelledPolicies
        /// flag.
        /// </summary>
        List<PolicySearchResult> SearchByPhoneNumber(string phoneNumber, bool allowPartialMatches);
        List<PolicySearchResult> SearchByPolicyNumber(string policyNumber, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches);
        /// <summary>
        /// Takes policyId and then clientId, while IDiamondProvider.SetDefaultToken takes them the
        /// other way round. Both are int, so the compiler does not catch a swap.
        /// </summary>
        bool SetDefaultToken(int policyId, int clientId, string Token);
        Quote StartEndorsementQuote(int policyId, int policyImageNumber, DateTimeOffset effectiveDate);
        /// <summary>
        /// There is no state id here, though IDiamondProvider.SubmitApplication also requires a
        /// stateId.
        /// </summary>
        void SubmitApplication(Quote quote, int companyId, int lobId);
    }
}
