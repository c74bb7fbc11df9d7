using GalrozaOne.Backup.Report;
using GalrozaOne.MetaAssembly;

// The factory class of GalrozaOne.Backup.Report, called by the registry (AbstractFactory) when it meets this assembly.
[assembly: Factory(typeof(ReportFactory))]
