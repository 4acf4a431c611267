/*
 * Turns a Diamond additional-interest list object into the framework's AdditionalInterest entity.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondToAdditionalInterestAdapter
    {
        AdditionalInterest ConvertToAdditionalInterest(Diamond.Common.Objects.Policy.AdditionalInterestList addInterest);
    }
}
