/*
 * Carries a policy's billing summary and the ClaimIdData that
 * IDiamondPersistence.GetIdsForClaimNumber returns. Amounts are decimal, and due dates are
 * nullable, so a missing date stays null instead of becoming a default value. Both payment lists
 * start empty.
 */
using System;
using System.Collections.Generic;

namespace CysaRio.Ralrolor.Entities
{
    public class BillingSummary
    {
        public decimal AmountToRenew { get; set; }
        public decimal AmountToReinstate { get; set; }
        public decimal Balance { get; set; }
        
        public DateTime? DueDate { get; set; }

        public List<DiamondPayment> Payments { get; set; } = new List<DiamondPayment>();
        public decimal PaidToDate { get; set; }
        public DateTime? NextPaymentDueDate { get; set; }

        public List<DiamondPayment> ScheduledInstallments { get; set; } = new List<DiamondPayment>();
    }

    /// <summary>
    /// Amount and DateAdded have internal setters, so only code in this assembly can fill a payment
    /// in; other callers can only read it.
    /// </summary>
    public class DiamondPayment
    {
        public DateTimeOffset DateAdded { get;  internal set; }
        public decimal Amount { get; internal set; }
    }

    public class ClaimIdData
    {
        public int ClaimControlId { get; set; }
        public int PolicyId { get; set; }
        public int PolicyImageNumber { get; set; }
        public DateTimeOffset EffectiveDate { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }
        public DateTimeOffset LossDate { get; set; }
    }
}
