using CysaRio.Ralrolor.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.Ralrolor.Processors;

/// <summary>
/// The image-to-quote adapter the factory returns for every program.
/// </summary>
public class GenericDiamondToQuoteAdapter(CatalogService catalogService, DiamondVersionData versionData) : DiamondToQuoteAdapter(catalogService, versionData) {
	/// <summary>
	/// No catalog or version table names transaction reasons, so the reason id is kept as text.
	/// </summary>
	protected override string MapTransactionReason(int transactionReasonId) => transactionReasonId.ToString();
}
