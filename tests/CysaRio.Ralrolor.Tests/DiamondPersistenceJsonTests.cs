using System.Reflection;
using CysaRio.Ralrolor.Persistence;
using CysaRio.Ralrolor.Provider;
using Microsoft.Extensions.DependencyInjection;

namespace CysaRio.Ralrolor.Tests;

/// <summary>
/// The policy system sends unset dates as empty objects; the persistence clears them before
/// deserializing, and leaves other empty objects as they are.
/// </summary>
public class DiamondPersistenceJsonTests {

    /// <summary>Answers LoadImage with a fixed reply; any other provider call fails.</summary>
    public class ImageProvider : DispatchProxy {
        public string Reply = string.Empty;

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod?.Name == nameof(IDiamondProvider.LoadImage) ? Reply : throw new NotSupportedException(targetMethod?.Name);
    }

    [Fact]
    public void GetPolicyImage_ClearsEmptyDateObjectsOnly() {
        var provider = DispatchProxy.Create<IDiamondProvider, ImageProvider>();
        ((ImageProvider)(object)provider).Reply = """
            {"ResponseData": {"Image": {
                "PolicyId": 7, "EffectiveDate": {},
                "Policy": {"CancelDate": {}, "Client": {}, "CreditCardData": {"ExpirationDate": {}, "AccountNumber": "4111"}},
                "LOB": {"PolicyLevel": {"PersonalAuto": {}}}
            }}}
            """;
        var services = Wiring.Services();
        services.AddScoped(_ => provider);

        var image = services.Resolve<IDiamondPersistence>().GetPolicyImage(7, 1);

        // A string-typed date cannot be read from {}, so this fails unless the object was cleared.
        Assert.Null(image.Policy.CreditCardData.ExpirationDate);
        Assert.Equal("4111", image.Policy.CreditCardData.AccountNumber);
        Assert.Equal(7, image.PolicyId);
        Assert.NotNull(image.Policy.Client);
        Assert.NotNull(image.LOB.PolicyLevel.PersonalAuto);
    }
}
