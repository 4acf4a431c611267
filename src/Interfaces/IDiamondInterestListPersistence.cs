/*
 * Reads an additional-interest list as a raw Diamond object by its id, and adds a framework
 * AdditionalInterest.
 */
namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondInterestListPersistence
    {
       Diamond.Common.Objects.Policy.AdditionalInterestList GetAdditionalInterestAsDiamondObject(int additionalInterestListId);
       void AddAdditionalInterest(Quoting.Framework.Entities.AdditionalInterest interest);
    }
}
