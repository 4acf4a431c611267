/*
 * Registers the Diamond feature with dependency injection: options bound from a configuration
 * section, plus scoped provider, persistence, service and adapter-factory implementations, so one
 * instance of each is shared per scope.
 */
using System.Runtime.CompilerServices;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Persistence;
using CysaRio.Ralrolor.Processors;
using CysaRio.Ralrolor.Provider;
using CysaRio.Ralrolor.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CysaRio.Ralrolor
{
	public static class ServiceCollectionExtensions
	{
		/// <summary>
		/// Repeated calls add duplicate registrations; resolving a single instance then returns the
		/// last one registered.
		/// </summary>
		public static void AddDiamond(this IServiceCollection services, IConfigurationSection section)
		{
			services.Configure<DiamondOptions>(section);
			services.AddScoped<IDiamondProvider, DiamondProvider>();
			services.AddScoped<IDiamondPersistence, DiamondPersistence>();
			services.AddScoped<IDiamondService, DiamondService>();
			services.AddScoped<IDiamondAdapterFactory, DiamondAdapterFactory>();
			services.AddScoped<IDiamondAgencyPersistence, DiamondAgencyPersistence>();
			services.AddScoped<IDiamondInterestListPersistence, DiamondInterestListPersistence>();
		}
	}
}
