using GalrozaOne.MetaAssembly;
using GalrozaOne.Agent;

namespace GalrozaOne.Updater
{
    /// <summary>
    /// MetaAssembly Updater factory.
    /// </summary>
    public static class UpdaterFactory
    {
        /// <summary>
        /// Registers MetaAssembly Updater components implementation.
        /// </summary>
        /// <param name="abstractFactory">The abstract factory.</param>
        public static void Register(IAbstractFactory abstractFactory)
        {
            // Only the agent's configuration registrations are added to the shared factory, so the
            // updater can resolve those services at runtime.
            AgentCoreFactory.RegisterConfiguration(abstractFactory);
        }
    }
}
