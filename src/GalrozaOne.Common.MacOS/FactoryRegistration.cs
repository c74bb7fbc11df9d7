using GalrozaOne.MacOs;
using GalrozaOne.MetaAssembly;

// The factory class of GalrozaOne.Common.MacOS, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(MacOsFactory))]
