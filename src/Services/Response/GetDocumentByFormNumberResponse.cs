namespace CysaRio.Ralrolor.Services.Response;

/// <summary>
/// The document's file content and the name to save it under; both stay unset when no form
/// matched.
/// </summary>
public class GetDocumentByFormNumberResponse
{
    public byte[] FileData { get; set; }
    public string FileName { get; set; }
}
