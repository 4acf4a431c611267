/*
 * Builds a Diamond policy Image from a Quote, and takes in an existing Image through
 * LoadExistingImage.
 */
using CysaRio.Quoting.Framework.Entities;
using DiamondPolicy=Diamond.Common.Objects.Policy;
namespace CysaRio.Ralrolor.Interfaces
{
    public interface IQuoteToDiamondAdapter
    {
        DiamondPolicy.Image ConvertQuoteToImage(Quote quote);
        void LoadExistingImage(DiamondPolicy.Image image);
    }
}
