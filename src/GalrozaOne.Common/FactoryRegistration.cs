using GalrozaOne;
using GalrozaOne.MetaAssembly;

// The factory classes of GalrozaOne.Common, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(CommonFactory))]
[assembly: Factory(typeof(CommonCryptographyFactory))]
