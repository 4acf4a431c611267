/*
 * Supplies converters between Diamond objects and framework types, plus a policy number strategy.
 * programId defaults to 0 only for the additional-interest and agency adapters.
 */
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Interfaces;

namespace CysaRio.Ralrolor.Interfaces
{
    public interface IDiamondAdapterFactory
    {
        IDiamondToAdditionalInterestAdapter GetAdditionalInterestAdapter(int programId=0);
        IDiamondToAgencyOffice GetDiamondToAgentAdapter(int programId=0);
        IDiamondToQuoteAdapter GetDiamondToQuoteAdapter(int programId,DiamondVersionData versionData);
        IPolicyNumberStrategy GetPolicyNumberStrategy();
        IQuoteToDiamondAdapter GetQuoteToDiamondAdapter(int programId,int cslob, DiamondVersionData versionData,DiamondSystemData systemData);
    }
}
