/*
 * Checks that the policy-number strategy maps a prefix to its program id in any case, and returns
 * 0 for an unknown prefix, a too-short number or null.
 */
using CysaRio.Ralrolor.Interfaces;

namespace CysaRio.Ralrolor.Tests;

public class PolicyNumberStrategyTests {

    [Theory]
    [InlineData("CAA1000001", 1)]
    [InlineData("txa2000002", 2)]
    [InlineData("ZZZ1000001", 0)]
    [InlineData("CA", 0)]
    [InlineData(null, 0)]
    public void GetProgramId_MatchesPrefixIgnoringCase(string policyNumber, int programId) {
        var strategy = Wiring.Services().Resolve<IDiamondAdapterFactory>().GetPolicyNumberStrategy();

        Assert.Equal(programId, strategy.GetProgramId(policyNumber));
    }
}
