using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.Ralrolor.Processors;

/// <summary>
/// The quote-to-image adapter the factory returns for every program.
/// </summary>
public class GenericQuoteToDiamondAdapter(CatalogService catalogService, IDiamondInterestListPersistence additionalInterestPersistence, IDiamondAgencyPersistence agencyPersistence, int cSLOB, DiamondVersionData versionData, DiamondSystemData systemData)
	: QuoteToDiamondAdapter(catalogService, additionalInterestPersistence, agencyPersistence, cSLOB, versionData, systemData) {
}
