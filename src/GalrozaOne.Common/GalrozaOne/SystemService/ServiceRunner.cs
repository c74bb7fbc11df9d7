/*
 * Exposes the platform's IServiceRunner, looked up through PlatformProvider on every access, and
 * defines event arguments carrying why a service stopped, with ServiceStopReason.Unknown as the
 * default.
 */
using System;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.SystemService
{
    public static class ServiceRunner
    {
        public static IServiceRunner Instance
        {
            get { return PlatformProvider.GetImplementation<IServiceRunner>(); }
        }
    }

    public class ServiceStopEventArgs : EventArgs
    {
        private readonly ServiceStopReason _reason;
        public ServiceStopEventArgs(ServiceStopReason reason = ServiceStopReason.Unknown)
        {
            _reason = reason;
        }
        public ServiceStopReason Reason
        {
            get { return _reason; }
        }
    }
}
