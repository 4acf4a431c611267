using System;

namespace CysaRio.Ralrolor.Services.Request;

public class SearchByNameRequest
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public int MaximumResultCount { get; set; }
    public bool ExcludeCancelledPolicies { get; set; }
    public bool AllowPartialMatches { get; set; }
    /// <summary>
    /// Nullable, so the search may leave the date of birth out.
    /// </summary>
    public DateTime? BirthDate { get; set; }
}
