/*
 * A policy note as GetPolicyNotes returns it. Text fields start empty, not null, and AddedDate may
 * be null.
 */
namespace CysaRio.Ralrolor.Entities
{
    public class PolicyNotes
    {
        public DateTime? AddedDate {  get; set; }
        public bool IsSticky { get; set; }
        public string Note {  get; set; } = string.Empty;
        public string Description { get; set; }= string.Empty;
        public string UserName { get; set; } = string.Empty;
    }
}
