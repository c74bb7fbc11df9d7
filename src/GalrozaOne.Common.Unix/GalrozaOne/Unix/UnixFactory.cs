/*
 * Registers SyslogLogger and CrondirTaskProvider as the default implementations of the system
 * logger and scheduled task provider interfaces on a supplied factory.
 */
using GalrozaOne.MetaAssembly;

namespace GalrozaOne.Unix;

public static class UnixFactory
{
    /// <summary>
    /// Marks Register as invoked without a direct call site, so JetBrains analysis does not flag it
    /// unused.
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    public static void Register(GalrozaOne.MetaAssembly.IAbstractFactory abstractFactory)
    {
        abstractFactory.RegisterDefaultImplementation<GalrozaOne.Log.ISystemLogger, global::SyslogLogger>();
        abstractFactory.RegisterDefaultImplementation<GalrozaOne.Scheduler.IScheduledTaskProvider, global::CrondirTaskProvider>();
    }
}
