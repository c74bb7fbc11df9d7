using GalrozaOne.Linux;
using GalrozaOne.MetaAssembly;

// The factory class of GalrozaOne.Common.Linux, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(LinuxFactory))]
