using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System;
using System.Diagnostics;
using System.IO;


namespace GalrozaOne.Core.Utility
{
    /// <summary>
    /// Utilities related to documents
    /// </summary>
    public static class DocumentUtility
    {

        /// <summary>
        /// Opens a temporary document
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        [Fork]
        public static void OpenTemporary(EntryPath entryPath)
            => openTemporary(entryPath);

        /// <summary>
        /// Opens a temporary file, for a specified file name.<br />
        /// The temporary file is deleted this document is closed
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <returns>the file stream</returns>
        public static EntryStream OpenTemporary(string fileName, TransactionSource transactionSource = null)
        {
            Guid parentDirectoryId;
            EntryPath tempFile;
            var tempDirectory = UnifiedFileSystem9.Local.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory(null);
            // A fresh GUID directory per document isolates it, and lets cleanup remove the parent
            // directory without touching other temporary files.
            parentDirectoryId = Guid.NewGuid();
            var parentDirectory = tempDirectory / parentDirectoryId.ToString("D");
            fileName = UnifiedFileSystem9.Local.GetCreatableEntryName(parentDirectory, fileName);
            tempFile = parentDirectory / fileName;
            var documentStream = UnifiedFileSystem9.Local.Create(tempFile);
            // Without a transaction source, the file is opened once the write stream is disposed.
            if (transactionSource == null)
            {
                documentStream.Disposed += (o, e) => OpenTemporary(tempFile);
                return documentStream;
            }
            // On commit, the file is opened only once the write stream is disposed, so the viewer
            // sees the complete content.
            transactionSource.RegisterCommit(() =>
            {
                documentStream.Disposed += (o, e) => OpenTemporary(tempFile);
            });
            transactionSource.RegisterRollback(() =>
            {
                // On rollback, the temporary directory is removed when the stream is disposed, and
                // nothing is opened.
                documentStream.Disposed += (o, e) => UnifiedFileSystem9.Local.TryRemove(tempFile.GetParent());
            });
            return documentStream;
        }

        /// <summary>
        /// openTemporary blocks for at least 30 seconds, so the public overload is marked Fork.
        /// </summary>
        [ExecutionPoint]
        private static void openTemporary(EntryPath entryPath)
        {
            Process process = null;
            try
            {
                process = Process.Start(new ProcessStartInfo
                {
                    FileName = entryPath.ToPlatform(),
                    UseShellExecute = true
                });
                // Process.Start can return null when the shell reuses an existing process. The
                // document cannot be tracked then, so a fixed 5 minute wait stands in before the
                // finally block removes it.
                if (process == null)
                {
                    FiberUtility.Sleep(UnitsUtility.mn(5));
                    return;
                }
                // Polls once per second until the viewer exits.
                while (!GalrozaOne.Utility.ProcessUtility.HasExited(process))
                    FiberUtility.Sleep(UnitsUtility.s(1));
            }
            finally
            {
                // Gives the viewer time to release the file before the whole per-document
                // temporary directory is removed.
                FiberUtility.Sleep(UnitsUtility.s(30));
                UnifiedFileSystem9.Local.TryRemove(entryPath.GetParent());
            }
        }
    }
}
