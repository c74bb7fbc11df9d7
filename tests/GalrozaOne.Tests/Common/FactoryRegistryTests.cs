using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Security;
using GalrozaOne.Linux.Security;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class FactoryRegistryTests
{
    [Fact]
    public void OneFactoryFindsCommonAndPlatformFactories()
    {
        // One lookup covers both the common and the platform factories. The factory is disposable,
        // hence the using.
        using var factory = new OneFactory();
        Assert.IsType<RandomGenerator>(factory.Get<IRandomGenerator>());
        Assert.IsType<NoFirewallProvider>(factory.Get<IFirewallProvider>());
    }
}
