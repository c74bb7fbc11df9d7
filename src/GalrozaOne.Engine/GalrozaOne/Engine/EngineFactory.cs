using GalrozaOne.Agent;
using GalrozaOne.MetaAssembly;

namespace GalrozaOne.Engine;

/// <summary>
/// MetaAssembly engine factory.
/// </summary>
public static class EngineFactory
{
    /// <summary>
    /// Registers the agent's configuration, which the engine's account options read and write.
    /// </summary>
    /// <param name="abstractFactory">The abstract factory.</param>
    public static void Register(IAbstractFactory abstractFactory)
    {
        AgentCoreFactory.RegisterConfiguration(abstractFactory);
    }
}
