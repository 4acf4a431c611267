namespace CysaRio.Ralrolor.Services.Request;

/// <summary>
/// A note to add to one policy.
/// </summary>
public class CreatePolicyNoteRequest
{
    public int PolicyId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string NoteText { get; set; }
    public bool IsSticky { get; set; }
}
