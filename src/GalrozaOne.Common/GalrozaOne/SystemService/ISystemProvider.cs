/*
 * Platform system operations: shutdown with optional delay and message, and disposable hibernation
 * blocking. CanShutdown defaults to true.
 */
using System;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.SystemService
{
    [PlatformImplementation]
    public interface ISystemProvider
    {
        bool CanShutdown { get { return true; } }
        void Shutdown(TimeSpan? delay = null, string message = null);
        IDisposable PreventHibernation();
    }
}
