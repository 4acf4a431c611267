/*
 * Selects a policy image by id and image number, with a cancellation reason and the date it takes
 * effect.
 */
using System;

namespace CysaRio.Ralrolor.Services.Request;

public class CancelPolicyRequest
{
    public int DiamondId { get; set; }
    public int PolicyImageNumber { get; set; }
    public string Reason { get; set; }
    public DateTimeOffset EffectiveDate { get; set; }
}
