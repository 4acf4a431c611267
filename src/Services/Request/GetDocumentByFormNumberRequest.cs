/*
 * Selects a policy image, a form number and a print recipient for fetching one document.
 */
namespace CysaRio.Ralrolor.Services.Request;

public class GetDocumentByFormNumberRequest
{
    
    public int PolicyId { get; set; }
    public int PolicyImageNumber { get; set; }
    /// <summary>
    /// Starts as an empty string, so an unset form number is never null.
    /// </summary>
    public string FormNumber { get; set; } = string.Empty;
    public int PrintRecipient { get; set; }
}
