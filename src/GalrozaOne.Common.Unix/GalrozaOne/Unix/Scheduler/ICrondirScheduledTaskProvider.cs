/*
 * Exposes the provider's crondir as one read-only string property.
 */
using GalrozaOne.Scheduler;
using GalrozaOne.Unix.Scheduler.Crontab;

namespace GalrozaOne.Unix.Scheduler
{
    public interface ICrondirScheduledTaskProvider
    {
        public string Crondir { get; }
    }
}
