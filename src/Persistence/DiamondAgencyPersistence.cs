/*
 * Resolves an agency code or numeric agency id to an InsuranceOffice by way of the Diamond
 * provider. The code path checks the cache first. On a miss it turns the code into a numeric id,
 * then calls the id overload, which loads the agency JSON and converts it with
 * DiamondToAgentAdapter. Only code lookups are cached; the id overload calls the provider every
 * time.
 */
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Provider;
using Newtonsoft.Json;
using CysaRio.Ralrolor.Processors;
using AgencyIdResponse = Diamond.SDK.Services.Messages.AdministrationService.GetAgencyIdByAgencyCode.Response;
using LoadAgencyResponse = Diamond.SDK.Services.Messages.AdministrationService.LoadAgency.Response;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Ralrolor.Persistence
{
    public class DiamondAgencyPersistence : AbstractPersistence, IDiamondAgencyPersistence
    {
        private readonly IDiamondProvider provider;

        public DiamondAgencyPersistence(
            IDiamondProvider provider,
            ICacheProvider cache
        ) : base(cache)
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "DiamondAgencyPersistence";

        public InsuranceOffice GetAgency(string code)
        {
            string cacheKey = WrapKey($"agencyCode_{code}");
            var cachedAgency = FromCache<InsuranceOffice>(cacheKey);
            if (cachedAgency != null)
            {
                return cachedAgency;
            }
            else
            {
                // Two provider calls happen on a cache miss: this one maps the code to an id, and
                // the overload below loads the agency.
                int diamondId = JsonConvert.DeserializeObject<AgencyIdResponse>(provider.GetAgencyIdByAgencyCode(code)).ResponseData.AgencyId;
                InsuranceOffice result = GetAgency(diamondId);
                if (result != null)
                {
                    // Null results are not cached, so a code with no agency calls the provider
                    // again on each lookup.
                    ToCache(cacheKey, result);
                }
                return result;
            }
        }

        public InsuranceOffice GetAgency(int agencyId)
        {
            // The null-conditional gives null when the whole response deserializes to null; a
            // response whose Agency is null also ends at the null return below.
            var diamondAgencyObject = JsonConvert.DeserializeObject<LoadAgencyResponse>(provider.LoadAgency(agencyId))?.ResponseData.Agency;
            if (diamondAgencyObject == null)
            {
                return null;
            }
            IDiamondToAgencyOffice diamondToAgentAdapter = new DiamondToAgentAdapter();
            return diamondToAgentAdapter.ConvertDiamondToAgencyOffice(diamondAgencyObject);
        }
    }
}
