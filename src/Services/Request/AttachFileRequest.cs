namespace CysaRio.Ralrolor.Services.Request;

/// <summary>
/// A file to attach to a policy image or, through the claim control id, to a claim.
/// </summary>
public class AttachFileRequest
{
    public int PolicyId { get; set; }
    public int PolicyImageNumber { get; set; }
    public int ClaimControlId { get; set; }
    public string FileDescription { get; set; }
    public string FileName { get; set; }
    public byte[] FileData { get; set; }
}
