/*
 * Creates the adapters and the policy-number strategy that translate between Diamond objects and
 * the quoting framework. It passes the catalog service and persistence objects supplied at
 * construction to the adapters that need them. Every factory method is virtual, and none of the
 * shown ones reads programId.
 */
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.Ralrolor.Processors;

public class DiamondAdapterFactory : IDiamondAdapterFactory {
	protected readonly CatalogService catalogService;
	protected readonly IDiamondInterestListPersistence interestListPersistence;
	protected readonly IDiamondAgencyPersistence agencyPersistence;



	public DiamondAdapterFactory(CatalogService catalogService, IDiamondInterestListPersistence interestListPersistence, IDiamondAgencyPersistence agencyPersistence) {
		this.catalogService = catalogService;
		this.interestListPersistence = interestListPersistence;
		this.agencyPersistence = agencyPersistence;
	}

	/// <summary>
	/// A new stateless adapter is returned on each call; it gets none of the factory's
	/// dependencies.
	/// </summary>
	public virtual IDiamondToAdditionalInterestAdapter GetAdditionalInterestAdapter(int programId = 0) {
		return new AdditionalInterestAdapter();
	}

	public virtual IDiamondToAgencyOffice GetDiamondToAgentAdapter(int programId = 0) {
		return new DiamondToAgentAdapter();
	}

	/// <summary>
	/// A new quote adapter is built on each call from the shared catalog service and the caller's
	/// version data.
	/// </summary>
	public virtual IDiamondToQuoteAdapter GetDiamondToQuoteAdapter(int programId, DiamondVersionData versionData) {
		return new GenericDiamondToQuoteAdapter(catalogService, versionData);
	}

	/// <summary>
	/// The cslob, version and system data come from the caller on each call, while the catalog
	/// service and both persistence objects come from the factory's fields.
	/// </summary>
	public virtual IQuoteToDiamondAdapter GetQuoteToDiamondAdapter(int programId, int cslob, DiamondVersionData versionData, DiamondSystemData systemData) {
		return new GenericQuoteToDiamondAdapter(catalogService, interestListPersistence, agencyPersistence, cslob, versionData, systemData);
	}

	public virtual IPolicyNumberStrategy GetPolicyNumberStrategy() {
		return new PolicyNumberStrategy(catalogService);
	}
}
