using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Registers the back end as the host does. The default address has nothing listening, so only
/// calls that stop at their argument checks may use it; job tests pass the stand-in's address.
/// The login is the stand-in's seeded one.
/// </summary>
public static class Wiring {

    public static ServiceCollection Services(string baseUrl = "http://127.0.0.1:9", string password = "stand-in-pass") {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> {
                ["Diamond:BaseUrl"] = baseUrl, ["Diamond:LoginName"] = "portal", ["Diamond:Password"] = password
            })
            .Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<ICacheProvider, MemoryCacheProvider>();
        services.AddSingleton(new CatalogService("catalog.json"));
        services.AddDiamond(configuration.GetSection("Diamond"));
        return services;
    }

    public static T Resolve<T>(this ServiceCollection services) where T : notnull =>
        services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<T>();
}
