/*
 * Wraps a quote to rate together with a quote type that may be left null.
 */
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.Ralrolor.Services.Request;

public class RateQuoteRequest
{
    public Quote Quote { get; set; }
    public QuoteType? QuoteType { get; set; }
}
