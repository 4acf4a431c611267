/*
 * Returns the quote produced when a pending image is acquired.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Services.Response;

public class AcquirePendingImageResponse
{
    public Quote Quote { get; set; }
}
