/*
 * Selects a policy image by id and image number for issuing a quote.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class IssueQuoteRequest
{
    public int DiamondPolicyId { get; set; }
    public int DiamondPolicyImageNumber { get; set; }
}
