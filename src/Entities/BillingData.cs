/*
 * Carries upcoming billing: the future installment amount, the next due date, and an installment
 * list that starts empty instead of null.
 */
using CysaRio.Quoting.Framework.Entities;
using System;
using System.Collections.Generic;

namespace CysaRio.Ralrolor.Entities
{
    public class BillingData
    {
        public decimal FutureInstallmentAmount { get; set; }
        public DateTime NextDueDate { get; set; }
        public List<Installment> Installments { get; set; } = new List<Installment>();
    }
}
