/*
 * Declares the contract for policy, billing, claim, attachment, agency, search, payment and
 * quoting operations. Every member except GetPrograms takes its input wrapped in a ServiceRequest
 * of some payload type and answers with a ServiceResponse, which is generic whenever a value comes
 * back. Callers program against this interface, and the signatures fix only the input and output
 * shapes.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Services.Request;
using CysaRio.Ralrolor.Services.Response;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using System.Collections.Generic;

namespace CysaRio.Ralrolor.Services
{
    public interface IDiamondService
    {
        /// <summary>
        /// Returns the non-generic ServiceResponse, so callers get an outcome but no payload;
        /// CreatePolicyNote, SetupRecurringRCCPPayment and SaveCreditCardData have the same shape.
        /// </summary>
        ServiceResponse ApplyPayment(ServiceRequest<ApplyCashRequest> request);
        ServiceResponse CreatePolicyNote(ServiceRequest<CreatePolicyNoteRequest> request);
        ServiceResponse<int> AttachFile(ServiceRequest<AttachFileRequest> request);
        ServiceResponse<InsuranceOffice> GetAgency(ServiceRequest<GetAgencyRequestData> request);
        /// <summary>
        /// Takes only an int payload rather than a request type, as GetAttachmentInfo does; this
        /// one returns raw bytes, while GetAttachmentInfo returns an Attachment record.
        /// </summary>
        ServiceResponse<byte[]> GetAttachment(ServiceRequest<int> request);
        ServiceResponse<Attachment> GetAttachmentInfo(ServiceRequest<int> request);
        ServiceResponse<List<Attachment>> GetAttachments(ServiceRequest<GetAttachmentsRequest> request);
        ServiceResponse<BillingSummary> GetBillingSummary(ServiceRequest<int> request);
        ServiceResponse<List<Loss>> GetClaims(ServiceRequest<string> request);
        ServiceResponse<GetDocumentByFormNumberResponse> GetDocumentByFormNumber(ServiceRequest<GetDocumentByFormNumberRequest> request);
        ServiceResponse<List<PolicyDocument>> GetDocumentList(ServiceRequest<int> request);
        ServiceResponse<List<PolicyDocument>> GetAgencyDocumentList(ServiceRequest<int> request);
        ServiceResponse<GetPolicyResponse> GetPolicy(ServiceRequest<GetPolicyRequest> request);
        ServiceResponse<GetPolicyResponse> GetPolicyByImage(ServiceRequest<GetPolicyRequest> request);
        /// <summary>
        /// This is the only member that takes no ServiceRequest and returns a bare list without a
        /// ServiceResponse wrapper, so it has no per-call input and no response envelope.
        /// </summary>
        List<Program> GetPrograms();
        ServiceResponse<Loss> LoadClaimInquiry(ServiceRequest<string> request);
        ServiceResponse<BillingData> LoadFutureInstallments(ServiceRequest<LoadFutureInstallmentsRequest> request);
        ServiceResponse<Quote> RateQuote(ServiceRequest<RateQuoteRequest> request);
        ServiceResponse<Quote> SaveRateIssue(ServiceRequest<SaveRateIssueRequest> request);
        ServiceResponse<List<PolicySearchResult>> SearchByName(ServiceRequest<SearchByNameRequest> request);
        /// <summary>
        /// The result type is nullable, so a response may carry no match; SearchByEmail and
        /// SearchByPhone have the same shape, while SearchByName returns a list.
        /// </summary>
        ServiceResponse<PolicySearchResult?> SearchByPolicyNumber(ServiceRequest<string> request);
        /// <summary>
        /// Returns an int payload, unlike SetupRecurringRCCPPayment, which returns a plain
        /// ServiceResponse.
        /// </summary>
        ServiceResponse<int> SetupRecurringEFTPayment(ServiceRequest<SetupRecurringEFTPaymentsRequest> request);
        ServiceResponse SetupRecurringRCCPPayment(ServiceRequest<SetupRecurringRCCPPaymentRequest> request);
        ServiceResponse<PolicySearchResult?> SearchByEmail(ServiceRequest<string> request);
        ServiceResponse<PolicySearchResult?> SearchByPhone(ServiceRequest<string> request);
        ServiceResponse<SubmitApplicationResponse> SubmitApplication(ServiceRequest<SubmitApplicationRequest> request);
        ServiceResponse<IssueQuoteResponse> IssueQuote(ServiceRequest<IssueQuoteRequest> request);
        ServiceResponse<AcquirePendingImageResponse> AcquirePendingImage(ServiceRequest<AcquirePendingImageRequest> request);
        ServiceResponse SaveCreditCardData(ServiceRequest<SaveCreditCardDataRequest> request);
        ServiceResponse<int> CancelPolicy(ServiceRequest<CancelPolicyRequest> request);
        ServiceResponse<Quote> StartEndorsement(ServiceRequest<StartEndorsementRequest> request);
        /// <summary>
        /// Takes a bare string and returns ClaimIdData; GetClaims and LoadClaimInquiry also take
        /// only a string payload.
        /// </summary>
        ServiceResponse<ClaimIdData> GetIdsFromClaimNumber(ServiceRequest<string> request);
    }
}
