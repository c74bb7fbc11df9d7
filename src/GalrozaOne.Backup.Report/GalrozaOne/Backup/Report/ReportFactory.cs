/*
 * Registration here only forwards the given abstract factory to the agent core's configuration
 * registration.
 */
using GalrozaOne.MetaAssembly;
using GalrozaOne.Agent;

namespace GalrozaOne.Backup.Report;

public static class ReportFactory
{
    public static void Register(IAbstractFactory abstractFactory)
    {
        AgentCoreFactory.RegisterConfiguration(abstractFactory);
    }
}
