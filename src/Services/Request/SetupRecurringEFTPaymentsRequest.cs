namespace CysaRio.Ralrolor.Services.Request;

/// <summary>
/// Bank account details for recurring EFT payments on one policy image.
/// </summary>
public class SetupRecurringEFTPaymentsRequest
{
    public string PolicyNumber { get; set; }
    public int PolicyId { get; set; }
    public int PolicyImageNumber { get; set; }
    public string RoutingNumber { get; set; }
    public string AccountNumber { get; set; }
    public string NameOfInstitution { get; set; }
    public string NameOnAccount { get; set; }
    public int DeductionDay { get; set; }
}
