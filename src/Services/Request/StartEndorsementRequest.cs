/*
 * Selects a policy image by id and image number and sets the effective date for starting an
 * endorsement.
 */
using System;

namespace CysaRio.Ralrolor.Services.Request;

public class StartEndorsementRequest
{
    public int DiamondId { get; set; }
    public int PolicyImageNumber { get; set; }
    public DateTimeOffset EffectiveDate { get; set; }
    /// <summary>
    /// Defaults to true, so it is only false when the caller sets it.
    /// </summary>
    public bool DeleteExistingQuote { get; set; } = true;
}
