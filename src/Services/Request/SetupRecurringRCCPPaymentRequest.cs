/*
 * Carries the policy number and id, client id, card token, last four digits, card type, expiry,
 * image number and payer name for a recurring card payment setup.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class SetupRecurringRCCPPaymentRequest
{
   
    public string PolicyNumber { get; set; }
    public int PolicyId { get; set; }

    public int ClientId { get; set; }

    public string Token { get; set; }

    public string Last4 { get; set; }

    public string CreditCardType { get; set; }

    public string CardExpiration { get; set; }

    /// <summary>
    /// Has no initializer, so an unset image number stays 0, unlike the card-data request's default
    /// of 1.
    /// </summary>
    public int PolicyImageNumber { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }


}
