using GalrozaOne.IO.FS9;
using System;

namespace GalrozaOne.Core.Backup9
{
    /// <summary>
    /// To intercept transfer errors.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="exception">The exception.</param>
    public delegate void OnTransferError(EntryPath entryPath, Exception exception);
}
