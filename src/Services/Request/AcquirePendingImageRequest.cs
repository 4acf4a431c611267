/*
 * Pairs a policy id with an image number to select the pending image to acquire.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class AcquirePendingImageRequest
{
    public int DiamondPolicyId { get; set; }
    public int DiamondPolicyImageNumber { get; set; }
}
