// Stand-in for the policy administration system's SDK objects for billing, claims, notes,
// printing and attachments: plain data classes with only the members the back end and the
// stand-in server use.
namespace Diamond.Common.Objects.Billing
{
    public class AccountInfo
    {
        public InsDateTime DueDate { get; set; }
    }

    public class CashItem
    {
        public InsDateTime CheckDate { get; set; }
        public DateTime? AddedDate { get; set; }
        public decimal Amount { get; set; }
    }

    public class BillingFuture
    {
        public DateTime DueDate { get; set; }
        public string Total { get; set; }
    }

    public class PreviewBillingData
    {
        public NextActivity NextActivity { get; set; }
        public InsCollection<PreviewFuture> Futures { get; set; } = new();
    }

    public class NextActivity
    {
        public decimal Amount { get; set; }
        public string NextDueDate { get; set; }
    }

    public class PreviewFuture
    {
        public DateTime DueDate { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    public class Eft
    {
        public int EftAccountId { get; set; }
        public string RoutingNumber { get; set; }
        public string AccountNumber { get; set; }
        public string NameOfInstitution { get; set; }
        public string NameOnAccount { get; set; }
        public int DeductionDay { get; set; }
    }

    public class PaymentProfile
    {
        public string Token { get; set; }
        public string CcLast4 { get; set; }
        public string CardExpire { get; set; }
        public int CardTypeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsDefault { get; set; }
    }
}

namespace Diamond.Common.Objects.Claims
{
    public class ClaimListItem
    {
        public string ClaimNumber { get; set; }
    }
}

namespace Diamond.Common.Objects.Claims.Inquiry
{
    public class Claim
    {
        public ClaimControl ClaimControl { get; set; } = new();
    }

    public class ClaimControl
    {
        public string ClaimControlId { get; set; }
        public string ClaimNumber { get; set; }
        public InsDateTime LossDate { get; set; }
    }
}

namespace Diamond.Common.Objects.Notes
{
    public class NoteListItem
    {
        public DateTime? AddedDate { get; set; }
        public PolicyNote Note { get; set; } = new();
    }

    public class PolicyNote
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public bool IsSticky { get; set; }
        public string UserName { get; set; }
    }
}

namespace Diamond.Common.Objects.Printing
{
    public class PrintForm
    {
        public int PolicyId { get; set; }
        public int PolicyImageNum { get; set; }
        public string FormNumber { get; set; }
        public string Description { get; set; }
        public DateTime? AddedDate { get; set; }
        public InsCollection<PrintRecipient> PrintRecipients { get; set; } = new();
    }

    public class PrintRecipient
    {
        public int PrintRecipientId { get; set; }
    }
}

namespace Diamond.Common.Objects.Attachments
{
    public class AttachListItem
    {
        public IdValue AttachmentId { get; set; } = new();
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime DateAttached { get; set; }
    }

    public class Attachment : AttachListItem
    {
        public byte[] FileBytes { get; set; }
    }
}
