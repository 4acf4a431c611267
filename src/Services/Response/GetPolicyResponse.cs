/*
 * Returns a policy as a quote together with its policy number.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Response;

public class GetPolicyResponse
{
    /// <summary>
    /// Starts as an empty string, so an unset number is never null.
    /// </summary>
    public string PolicyNumber { get; set; } = string.Empty;
    public Quote Policy { get; set; }
}
