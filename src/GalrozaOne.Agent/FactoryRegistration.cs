using GalrozaOne.Agent;
using GalrozaOne.Backup;
using GalrozaOne.MetaAssembly;

// The factory classes of GalrozaOne.Agent, called by the registry (AbstractFactory) when it meets this assembly:
// the agent's own implementations, and the core API with its configuration (GalrozaOne.Agent.Core registers no
// factory itself, as the updater and the report program call AgentCoreFactory.RegisterConfiguration on their own).
[assembly: Factory(typeof(BackupFactory))]
[assembly: Factory(typeof(AgentCoreFactory))]
