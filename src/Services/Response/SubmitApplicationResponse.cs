/*
 * Returns the quote that results from submitting an application.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Response;

public class SubmitApplicationResponse
{
    public Quote Quote { get; set; }

    public SubmitApplicationResponse()
    {
    }
}
