using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Ralrolor.Persistence;
using CysaRio.Ralrolor.Services;
using CysaRio.Ralrolor.Services.Request;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// Base of the job tests: each test gets its own stand-in policy system, fresh from seed.json, and
/// one scope of the back end wired to it, from which it resolves what a caller would.
/// </summary>
public abstract class StandInTests : IAsyncLifetime {

    WebApplication app;
    ServiceProvider provider;
    IServiceScope scope;

    protected string Url => app.Urls.First();

    protected IDiamondService Service => Get<IDiamondService>();

    protected IDiamondPersistence Persistence => Get<IDiamondPersistence>();

    protected T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    protected Quote GetPolicy(string policyNumber) => Service.GetPolicy(new(new GetPolicyRequest { PolicyNumber = policyNumber })).ResponseData.Policy;

    protected Quote GetPolicyByImage(int diamondId, int imageNumber) =>
        Service.GetPolicyByImage(new(new GetPolicyRequest { DiamondId = diamondId, PolicyImageNumber = imageNumber })).ResponseData.Policy;

    /// <summary>Starts an endorsement of policy 1001's in-force image 2 (or another), effective in 20 days.</summary>
    protected ServiceResponse<Quote> StartEndorsement(bool deleteExistingQuote = false, int imageNumber = 2) => Service.StartEndorsement(new(new StartEndorsementRequest {
        DiamondId = 1001, PolicyImageNumber = imageNumber, EffectiveDate = DateTimeOffset.UtcNow.AddDays(20), DeleteExistingQuote = deleteExistingQuote
    }));

    /// <summary>The status codes of policy 1001's images, oldest first.</summary>
    protected IEnumerable<string> History() => Persistence.GetPolicyHistory(1001).Select(X => X.Status);

    public async Task InitializeAsync() {
        app = await DiamondServer.StandInServer.StartAsync();
        provider = Wiring.Services(Url).BuildServiceProvider();
        scope = provider.CreateScope();
    }

    public async Task DisposeAsync() {
        scope.Dispose();
        await provider.DisposeAsync();
        await app.DisposeAsync();
    }
}
