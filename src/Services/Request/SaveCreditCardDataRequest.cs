/*
 * Carries a policy and client id, a card token, the last four digits, expiry, card type and
 * cardholder name for storing card data.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class SaveCreditCardDataRequest
{
    public int PolicyId { get; set; }
    public int ClientId { get; set; }
    public string Token { get; set; }
    public string LastFourDigits { get; set; }
    public string ExpirationDate { get; set; }
    public string CardType { get; set; }
    public string CardholderFirstName { get; set; }
    public string CardholderLastName { get; set; }
    /// <summary>
    /// Image number defaults to 1 when the caller does not set it.
    /// </summary>
    public int PolicyImageNumber { get; set; } = 1;
}
