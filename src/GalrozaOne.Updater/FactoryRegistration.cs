using GalrozaOne.MetaAssembly;
using GalrozaOne.Updater;

// The factory class of GalrozaOne.Updater, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(UpdaterFactory))]
