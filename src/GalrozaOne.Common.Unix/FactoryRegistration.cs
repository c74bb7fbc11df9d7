using GalrozaOne.MetaAssembly;
using GalrozaOne.Unix;

// The factory class of GalrozaOne.Common.Unix, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(UnixFactory))]
