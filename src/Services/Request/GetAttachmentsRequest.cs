/*
 * Selects a policy image by policy id and image number for fetching attachments.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class GetAttachmentsRequest
{
    public int PolicyId { get; set; }
    public int PolicyImageNumber { get; set; }
}
