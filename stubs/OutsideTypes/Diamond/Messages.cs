// Stand-in for the policy administration system's SDK reply messages
// (Diamond.SDK.Services.Messages.*): each call's Response carries its ResponseData, with only the
// members the back end reads.
using Diamond.Common.Objects;
using Diamond.Common.Objects.Attachments;
using Diamond.Common.Objects.Billing;
using Diamond.Common.Objects.Claims;
using Diamond.Common.Objects.Claims.Inquiry;
using Diamond.Common.Objects.Notes;
using Diamond.Common.Objects.Policy;
using Diamond.Common.Objects.Printing;

namespace Diamond.SDK.Services.Messages
{
    public abstract class ResponseBase<T>
    {
        public T ResponseData { get; set; }
    }

    public class SuccessData { public bool Success { get; set; } }
}

namespace Diamond.SDK.Services.Messages.AdditionalInterestService
{
    public class ListData { public AdditionalInterestList AdditionalInterestList { get; set; } }
    namespace LoadForId { public class Response : ResponseBase<ListData> { } }
    namespace SaveAIList { public class Response : ResponseBase<ListData> { } }
    namespace LookupLoad
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<AdditionalInterestList> AdditionalInterestLists { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.AdministrationService
{
    namespace GetAgencyIdByAgencyCode
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public int AgencyId { get; set; } }
    }
    namespace LoadAgency
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public Diamond.Common.Objects.Policy.Agency.Agency Agency { get; set; } }
    }
}

namespace Diamond.SDK.Services.Messages.AttachmentService
{
    namespace AttachFile
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public Attachment Attachment { get; set; } }
    }
    namespace LoadInfo
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public AttachListItem AttachItem { get; set; } }
    }
    namespace GetAttachments
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<AttachListItem> AttachItems { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.BillingService
{
    public class EftData { public Eft Eft { get; set; } }
    namespace ApplyCash { public class Response : ResponseBase<SuccessData> { } }
    namespace SavePolicyCreditCardInfo { public class Response : ResponseBase<SuccessData> { } }
    namespace GetPolicyEftInfo { public class Response : ResponseBase<EftData> { } }
    namespace SavePolicyEftInfo
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public int EftAccountId { get; set; } }
    }
    namespace GetAccountInfo
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<AccountInfo> AccountInfos { get; set; } = new(); }
    }
    namespace GetAccountBalance
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public AccountBalance AccountBalance { get; set; } = new(); }
        public class AccountBalance { public decimal Current { get; set; } }
    }
    namespace GetBillingFutures
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<BillingFuture> Futures { get; set; } = new(); }
    }
    namespace LoadBillingSummary
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData
        {
            public decimal AmountToRenew { get; set; }
            public decimal AmountToReinstate { get; set; }
            public decimal PaidToDate { get; set; }
            public DateTime NextPaymentDueDate { get; set; }
            public InsCollection<CashItem> Cash { get; set; } = new();
        }
    }
    namespace LoadPreview
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public PreviewBillingData BillingData { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.ClaimsService
{
    namespace LoadClaimsList
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<ClaimListItem> ClaimsList { get; set; } }
    }
    namespace LoadClaimInquiry
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<Claim> Claims { get; set; } }
    }
    namespace LoadClaimDetailInfo
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public Claim ClaimDetail { get; set; } }
    }
    namespace GetPolicyIdNumForClaimControlId
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public int PolicyId { get; set; } public int PolicyImageNum { get; set; } }
    }
    namespace GetIdsForClaimNumber
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData
        {
            public int ClaimControlId { get; set; }
            public int PolicyId { get; set; }
            public int PolicyImageNum { get; set; }
            public DateTime EffDate { get; set; }
            public DateTime ExpDate { get; set; }
            public DateTime LossDate { get; set; }
        }
    }
}

namespace Diamond.SDK.Services.Messages.CreditCardService
{
    namespace SaveCreditCardToken { public class Response : ResponseBase<SuccessData> { } }
    namespace SetDefaultToken { public class Response : ResponseBase<SuccessData> { } }
    namespace LoadCustomerAndPaymentProfiles
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public int ClientId { get; set; } public InsCollection<PaymentProfile> PaymentProfiles { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.NotesService
{
    namespace LoadNotes
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<NoteListItem> Notes { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.PolicyService
{
    public class ImageData { public Image Image { get; set; } }
    public class PolicyImageData { public Image PolicyImage { get; set; } }
    public class SearchData { public InsCollection<PolicySearchItem> Results { get; set; } = new(); }
    namespace LoadImage { public class Response : ResponseBase<ImageData> { } }
    namespace SaveRate { public class Response : ResponseBase<ImageData> { } }
    namespace SaveRateIssue { public class Response : ResponseBase<ImageData> { } }
    namespace RateOnly { public class Response : ResponseBase<PolicyImageData> { } }
    namespace AcquirePendingImage { public class Response : ResponseBase<PolicyImageData> { } }
    namespace PromoteQuoteToPending { public class Response : ResponseBase<SuccessData> { } }
    namespace SearchByName { public class Response : ResponseBase<SearchData> { } }
    namespace SearchByEmailAddress { public class Response : ResponseBase<SearchData> { } }
    namespace SearchByPhoneNumber { public class Response : ResponseBase<SearchData> { } }
    namespace SearchByPolicyNumber { public class Response : ResponseBase<SearchData> { } }
    namespace SubmitApplication
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData : ImageData { public int PolicyId { get; set; } public int PolicyImageNum { get; set; } }
    }
    namespace GetPolicyHistory
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public HistoryData Data { get; set; } = new(); }
        public class HistoryData { public List<History> CoreItems { get; set; } = new(); }
    }
    namespace QueryForPolicyNumber
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<QuickLookup> DataItems { get; set; } = new(); }
    }
}

namespace Diamond.SDK.Services.Messages.PrintingService
{
    namespace LoadPrintHistory
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public InsCollection<PrintForm> PrintHistory { get; set; } = new(); }
    }
    namespace ReprintJob
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public byte[] Data { get; set; } }
    }
}

namespace Diamond.SDK.Services.Messages.TransactionService
{
    namespace SubmitTransaction { public class Response : ResponseBase<PolicyService.PolicyImageData> { } }
}

namespace Diamond.SDK.Services.Messages.UtilityService
{
    namespace GetSystemDate
    {
        public class Response : ResponseBase<ResponseData> { }
        public class ResponseData { public DateTime SystemDate { get; set; } }
    }
}
