using System;
using System.Linq;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Core
{
    /// <summary>
    /// The check every program passes through first: the platform launcher runs all platform checks
    /// (<see cref="IPlatformLauncherCheck"/> implementations: culture support, cryptography loader, …) and, when one
    /// of them requires it, relaunches the program as a sub-process with the environment it needs.
    /// </summary>
    public static class CoreCheck
    {
        /// <summary>
        /// Runs the platform checks; returns true when the program was relaunched (the caller then stops and
        /// returns <paramref name="exitCode"/>, the exit code of the relaunched program).
        /// </summary>
        public static bool Relaunch(out int exitCode)
        {
            var launcher = PlatformProvider.GetImplementation<IPlatformLauncher>();
            var checks = PlatformProvider.GetImplementations<IPlatformLauncherCheck>()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IPlatformLauncherCheck)Activator.CreateInstance(t)!)
                .ToArray();
            return launcher.Relaunch(out exitCode, checks);
        }
    }
}
