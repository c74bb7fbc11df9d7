using GalrozaOne.Engine;
using GalrozaOne.MetaAssembly;

// The factory class of GalrozaOne.Engine, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(EngineFactory))]
