/*
 * Identifies a policy by id and image number or by policy number, with a flag for using a cached
 * copy.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class GetPolicyRequest
{
    public bool FromCache { get; set; }
    public int DiamondId { get; set; }
    public int PolicyImageNumber { get; set; }
    public string PolicyNumber { get; set; } = string.Empty;
}
