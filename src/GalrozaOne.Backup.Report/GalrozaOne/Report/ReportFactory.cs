using GalrozaOne.Agent;
using GalrozaOne.MetaAssembly;

namespace GalrozaOne.Report;

/// <summary>
/// Report factory
/// </summary>
public static class ReportFactory
{
    /// <summary>
    /// Registers this factory, from meta-assembly.
    /// </summary>
    /// <param name="abstractFactory">The abstract factory.</param>
    public static void Register(IAbstractFactory abstractFactory)
    {
        // Delegates to the shared agent configuration registration, so report components resolve
        // the same agent settings services.
        AgentCoreFactory.RegisterConfiguration(abstractFactory);
    }
}
