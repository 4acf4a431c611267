/*
 * Carries a policy number, payment method, amount and optional date for applying a cash payment.
 */
using System;
using CysaRio.Ralrolor.Enums;

namespace CysaRio.Ralrolor.Services.Request;

public class ApplyCashRequest
{
    public string PolicyNumber { get; set; }
    /// <summary>
    /// Falls back to credit card when the caller sets no method.
    /// </summary>
    public PaymentMethods PaymentMethod { get; set; } = PaymentMethods.CreditCard;
    public decimal CashAmount { get; set; }
    /// <summary>
    /// Nullable, so a request may omit the payment date altogether.
    /// </summary>
    public DateTimeOffset? PaymentDate { get; set; }
}
