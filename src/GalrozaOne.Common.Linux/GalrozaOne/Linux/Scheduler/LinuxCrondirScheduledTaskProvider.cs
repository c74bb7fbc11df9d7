#region Using directives

using GalrozaOne.Diagnostic;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.Security;
using GalrozaOne.Unix.Scheduler.Crontab;
using JetBrains.Annotations;

#endregion

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Linux.Scheduler
{
    /// <summary>
    /// A task provider that handles cron.d via crontab
    /// </summary>
    [UsedImplicitly]
    public class LinuxCrondirScheduledTaskProvider : CrondirScheduledTaskProvider
    {
        /// <summary>
        /// Gets cron.d folder
        /// </summary>
        public override string Crondir => "/etc/cron.d";
    }
}
