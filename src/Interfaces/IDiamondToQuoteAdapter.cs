/*
 * Converts a Diamond policy Image into a framework Quote.
 */
using Diamond.Common.Objects.Policy;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondToQuoteAdapter
    {
        Quote ConvertImageToQuote(Image image);
    }
}
