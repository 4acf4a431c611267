/*
 * Looks up an insurance office either by agency code or by numeric agency id.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondAgencyPersistence
    {
        InsuranceOffice GetAgency(string code);
        InsuranceOffice GetAgency(int agencyId);
    }
}
