/*
 * Shuts the machine down by running the shutdown command with arguments built from the delay and
 * the reason. Hibernation prevention is not provided and returns null.
 */
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Process;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;

[UsedImplicitly]
internal sealed class MacSystemProvider : ISystemProvider
{
    void ISystemProvider.Shutdown(TimeSpan? delay, string? reason)
    {
        var args = CommandLineArguments.FromArguments(EnumerateShutdownArguments(delay, reason));
        ProcessUtility.Run("shutdown", args, null);
    }

    // shutdown [-k] [-r] [-h] [-n] [-o] [-f] [-c] [-s] [-u] [-x] [-t secs] time [warning-message]
    private static IEnumerable<string> EnumerateShutdownArguments(TimeSpan? delay, string? reason)
    {
        yield return "-h";
        // The delay is truncated to whole minutes: 90 seconds gives +1, and a null delay gives +0.
        yield return $"+{(int)(delay ?? TimeSpan.Zero).TotalMinutes}";
        // A null reason adds no message argument.
        if (reason != null)
            yield return reason.EnquoteIfNecessary();
    }

    IDisposable? ISystemProvider.PreventHibernation()
        => null;
}
