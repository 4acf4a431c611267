/*
 * Converts a Diamond Agency object into the framework's InsuranceOffice entity.
 */
using Diamond.Common.Objects.Policy.Agency;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondToAgencyOffice
    {
        InsuranceOffice ConvertDiamondToAgencyOffice(Agency agency);
    }
}
