/*
 * Selects a policy image by id and image number for loading future installments.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class LoadFutureInstallmentsRequest
{
    public int PolicyId { get; set; }
    public int PolicyImageNumber { get; set; }
}
