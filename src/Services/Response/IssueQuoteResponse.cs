/*
 * Returns the quote that results from issuing.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Response;

public class IssueQuoteResponse
{
    public Quote Quote { get; set; }
}
