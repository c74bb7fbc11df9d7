using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment.Passive;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Text;
using GalrozaOne.Threading;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    /// <summary>
    /// Fragment file system 9
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.FS9.FileSystem9" />
    public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>
    {
        /// <summary>
        /// Reads the specified version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9CorruptionException"></exception>
        private byte[] Read(FragmentReference version, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            using var target = new MemoryStream();
            var fragmentPath = DataPath(version);
            try
            {
                using (var dataStream = GetInnerFileSystem().Open(fragmentPath, access: EntryAccess.Read, transactionSource: transactionSource, identitySource: identitySource))
                {
                    // fragment with no data
                    if (dataStream.Length == 0)
                        return Array.Empty<byte>();
                    // Data is decrypted first and then decompressed, which reverses the order used
                    // in WriteFragmentData.
                    using var fragmentKey = CreateEncryptedStream(dataStream) ?? throw new FileSystem9CorruptionException("No encryption key provided", fragmentPath);
                    using var input = CreateDecompressionStream(fragmentKey);
                    input.CopyTo(target);
                    RaiseSecondaryPhysicalEvent(target.Length);
                    return target.ToArray();
                }
            }
            catch (InvalidDataException exception)
            {
                throw new FileSystem9CorruptionException("Invalid data", fragmentPath, exception);
            }
            catch (CryptographicException exception)
            {
                throw new FileSystem9CorruptionException("Cryptographic exception", fragmentPath, exception);
            }
        }

        /// <summary>
        /// Gets the data fragment path.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <returns></returns>
        private static EntryPath DataPath(FragmentReference signature)
        {
            try
            {
                // A fragment with no signature has no data file, so it has no path.
                if (signature.FragmentSignature == null)
                    return null;
                return FragmentDirectoryName(signature) / FragmentDataFileName;
            }
            catch (Exception exception)
            {
                // Details of the signature are attached to the exception before it is rethrown, to
                // help diagnose signatures that are malformed or too short.
                exception.Data["FragmentReference"] = EncodeBase32(signature.FragmentSignature);
                exception.Data["FragmentReference.Length"] = signature.FragmentSignature?.Length;
                throw;
            }
        }

        /// <summary>
        /// Gets the data fragment path.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <returns></returns>
        private static EntryPath FragmentDirectoryName(FragmentReference signature)
        {
            // The Base32 signature is split into two 2-character directory levels plus the rest.
            // For example, "ABCDEFGH" becomes fragments/AB/CD/EFGH, which spreads fragments across
            // many directories.
            var signatureString = EncodeBase32(signature.FragmentSignature);
            var dir1 = signatureString.Substring(0, 2);
            var dir2 = signatureString.Substring(2, 2);
            var fileName = signatureString.Substring(4);
            return EntryPath.Relative(FragmentsDirectoryName, dir1, dir2, fileName);
        }

        /// <summary>
        /// Writes a fragment.
        /// If it is full of 0, it is discarded.
        /// If something is written,
        /// Opens a new fragment file system entry.
        /// </summary>
        public void WriteSingleFragment(byte[] fragment, int offset, int count, DateTime version, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            WriteFragment(fragment, offset, count, version, transactionSource, identitySource);
        }

        /// <summary>
        /// Writes a fragment.
        /// If it is full of 0, it is discarded.
        /// If something is written,
        /// Opens a new fragment file system entry.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="version">The version.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="reference">The fragment reference, if already known.</param>
        /// <returns>
        /// The fragment reference
        /// </returns>
        internal FragmentReference WriteFragment(byte[] fragment, int offset, int count, DateTime version, TransactionSource? transactionSource, IdentitySource? identitySource, FragmentReference reference)
        {
            // A null fragment is stored as a reference with no signature, and nothing is written.
            // This is allowed only for a full block of WriteFragmentSize bytes.
            if (fragment == null)
            {
                if (count != WriteFragmentSize)
                    throw new ArgumentException("E1026: count must be a multiple of block size");
                return new FragmentReference(fragmentSignature: null, version: version);
            }

            // The reference is derived from a hash of the content. Identical data maps to the same
            // path and is stored only once.
            reference ??= new FragmentReference(ComputeHash(fragment, offset, count), version: version);

            // if it's already written, return
            var path = DataPath(reference);
            // Another writer may create the same content-addressed fragment at the same time. The
            // loop checks again whether it exists, retries the create, and gives up after twelve
            // tries.
            for (var i = 0; ; i++)
            {
                if (GetInnerFileSystem().Exists(path, EntryAccess.Read))
                    break;
                // This is reached only when the create keeps failing with "already exists" while
                // the entry still cannot be seen for reading.
                if (i > 10)
                    throw new FileSystem9EntryException("Unknown error while writing fragment " + BytesUtility.ToBase32String(reference.FragmentSignature, false), path);
                var fragmentName = BytesUtility.ToBase32String(reference.FragmentSignature, false);
                // Each fragment write runs in its own transaction under the current aggregate's
                // parent. It is committed only after the entry stream is closed.
                using var fragmentTransaction = Aggregate.New(Aggregate.Current.GetSafeParent(), fragmentName);
                try
                {
                    using (var entry = GetInnerFileSystem().Create(path, access: EntryAccess.CreateAndWrite, transactionSource: transactionSource, identitySource: identitySource))
                    {
                        var fragmentLength = WriteFragmentData(fragment, offset, count, entry);
                        RaisePhysicalEvent(fragmentLength);
                    }

                    fragmentTransaction.Commit();
                    break;
                }
                catch (FileSystem9EntryAlreadyExistsException)
                {
                    // it means another stream beats this to write
                    // we restart...
                }
            }

            return reference;
        }

        /// <summary>
        /// Writes the fragment data itself.
        /// Actually writes to the <paramref name="entry" /> stream, minus some transformation.
        /// </summary>
        /// <param name="fragment">The fragment.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        private int WriteFragmentData(byte[] fragment, int offset, int count, Stream entry)
        {
            var length = new FragmentWriteContext();
            // Bytes are counted on the outermost stream. The reported length is therefore the
            // physical size on disk, after compression and encryption.
            using (var outerEventStream = new EventStream(entry))
            {
                outerEventStream.WriteData += length.OnTransfer;
                using (var innerKeyStream = CreateConditionalEncryptedStream(outerEventStream, true))
                using (var input = CreateCompressionStream(innerKeyStream))
                    input.Write(fragment, offset, count);
            }
            // The store parameters are written once, after the first fragment has been written
            // successfully.
            EnsureFragmentParameters();
            return length.TotalBytes;
        }

        /// <summary>
        /// Reads the parameters and returns the modifies copy with new parameters, if any.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private FragmentFileSystemParameters ReadFragmentSystemParameters(FragmentFileSystemParameters parameters)
        {
            try
            {
                using var dataStream = GetInnerFileSystem().Open("parameters".ToRelativePath(), access: EntryAccess.Read);
                // An existing parameter file marks the store as initialized even if it cannot be
                // deserialized. Because of this, EnsureFragmentParameters never overwrites it.
                isInitialized = true;
                // Only settings present in the file override the defaults passed in. Missing
                // values keep the caller's values.
                if (parametersSerializer.SafeDeserialize<FragmentParameterSet>(dataStream) is { } data)
                {
                    if (data.NameEncryptionAlgorithm != null)
                        parameters = parameters with { NameEncryptionAlgorithm = data.NameEncryptionAlgorithm };
                    if (data.NameEncryptionCipherMode != null)
                        parameters = parameters with { NameEncryptionCipherMode = data.NameEncryptionCipherMode };
                    if (data.NameEncryptionPaddingMode != null)
                        parameters = parameters with { NameEncryptionPaddingMode = data.NameEncryptionPaddingMode };
                    if (data.SignatureAlgorithm != null)
                        parameters = parameters with { SignatureAlgorithm = data.SignatureAlgorithm };
                    if (data.FragmentSize.HasValue)
                        parameters = parameters with { FragmentSize = data.FragmentSize.Value };
                }
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // no parameter file is okay
            }

            return parameters;
        }

        /// <summary>
        /// Writes the fragment file system parameters, if not done yet.
        /// </summary>
        private void EnsureFragmentParameters()
        {
            if (isInitialized)
                return;
            WriteFragmentParameters();
        }

        /// <summary>
        /// Writes the fragment file system parameters.
        /// </summary>
        private void WriteFragmentParameters()
        {
            // The flag is set before writing, so a failed write is never retried in this instance.
            isInitialized = true;
            try
            {
                using var transaction = Aggregate.New();
                var data = new FragmentParameterSet
                {
                    NameEncryptionAlgorithm = NameEncryptionAlgorithm,
                    NameEncryptionCipherMode = NameEncryptionCipherMode,
                    NameEncryptionPaddingMode = NameEncryptionPaddingMode,
                    SignatureAlgorithm = GetSignatureAlgorithm(),
                    FragmentSize = WriteFragmentSize,
                };
                using (var dataStream = GetInnerFileSystem().Create("parameters".ToRelativePath(), access: EntryAccess.Write))
                    parametersSerializer.Serialize(dataStream, data);
                transaction.Commit();
            }
            catch (IOException)
            {
                // this is really NOT a problem
            }
            catch (FileSystem9Exception)
            {
                // this is really NOT a problem
            }
        }

        /// <summary>
        /// Purges the specified versions.
        /// </summary>
        /// <param name="versions">The versions.</param>
        /// <param name="purgeDate">The purge date.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        public IEnumerable<AnyVersion> Purge(IEnumerable<AnyVersion> versions, DateTime? purgeDate, EntryAccess access = EntryAccess.Delete, TransactionSource? transactionSource = null,
            IdentitySource? identitySource = null)
        {
            return PurgeVersions(versions, purgeDate, access, transactionSource, identitySource);
        }

        /// <summary>
        /// Purges the versions immediately.
        /// </summary>
        /// <param name="versions">The versions.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="access">The access.</param>
        private void WriteVersionsPurger(IEnumerable<FragmentEntryVersionInformation> versions, TransactionSource? transactionSource, IdentitySource? identitySource, EntryAccess access)
        {
            var deletedFragments = new PathMarkTracker();
            // The versions are materialized once, because the sequence may be lazy and must not be
            // enumerated more than once.
            versions = versions.Read();
            foreach (var version in versions)
            {
                // Fragment paths are read before the linked versions are purged.
                var innerFragments = FragmentsOf(version).Read();
                // Linked versions are purged before this version's own fragments.
                foreach (var innerVersionLink in VersionLinksOf(version).Read())
                    PurgeInnerVersion(innerVersionLink, access, deletedFragments, transactionSource, identitySource);
                foreach (var outerFragment in innerFragments)
                    PurgeFragment(outerFragment, access, transactionSource, identitySource);
            }
        }

        /// <summary>
        /// Writes the versions purger.
        /// </summary>
        /// <param name="versions">The versions.</param>
        /// <param name="purgeDate">The purge date.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="access">The access.</param>
        private void WriteVersionsPurger(IEnumerable<FragmentEntryVersionInformation> versions, DateTime? purgeDate, TransactionSource? transactionSource, IdentitySource identitySource, EntryAccess access)
        {
            var purgeScript = PurgeScript(versions);
            // The date goes into the script file name so that pending purges can be filtered by
            // date without opening the file. Scripts with no date get an empty part, which gives
            // "purge--{guid}.v2".
            var fileName = purgeDate == null ? "" : purgeDate.Value.ToString("yyyyMMddHHmmss");
            // The GUID keeps names unique when several scripts share the same purge date.
            var scriptFileName = $"purge-{fileName}-{Guid.NewGuid():n}.v2";

            using var purgeVersionStream = GetInnerFileSystem().Create(EntryPath.Relative(PurgeDirectoryName, scriptFileName), access: EntryAccess.CreateAndWrite, transactionSource: transactionSource, identitySource: identitySource);
            using var sw = new StreamWriter(purgeVersionStream, Encodings.UTF8NoBom);
            sw.Write(purgeScript);
        }

        /// <summary>
        /// Gets the version information of the given versions.
        /// Failures are collected in <paramref name="exceptions"/>.
        /// </summary>
        /// <param name="versions">The versions.</param>
        /// <param name="exceptions">The exceptions.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        private IEnumerable<FragmentEntryVersionInformation> GetVersionInformations(IEnumerable<AnyVersion> versions, ICollection<Exception> exceptions, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            foreach (var version in versions)
            {
                FragmentEntryVersionInformation information = null;
                try
                {
                    // Versions that cannot be opened are recorded in the exceptions and skipped,
                    // so one bad version does not stop the whole batch.
                    information = GetVersionOrThrow(version.Path, version.Version, transactionSource, identitySource);
                }
                catch (Exception exception)
                {
                    exceptions.Add(exception);
                }

                if (information != null)
                    yield return information;
            }
        }

        /// <summary>
        /// Gets the fragments of a version.
        /// </summary>
        /// <param name="outerInformation"></param>
        /// <returns></returns>
        private IEnumerable<EntryPath> FragmentsOf(FragmentEntryVersionInformation outerInformation)
        {
            foreach (var versionLink in outerInformation.Link)
            {
                if (versionLink.FragmentSignature != null)
                    yield return DataPath(versionLink);
            }
        }

        /// <summary>
        /// Gets the version links of a version.
        /// </summary>
        /// <param name="outerInformation">The outer information.</param>
        /// <returns></returns>
        private static IEnumerable<EntryPath> VersionLinksOf(FragmentEntryVersionInformation outerInformation)
        {
            // the version file that holds the version
            return GetBackingPaths(outerInformation);
        }

        /// <summary>
        /// Gets the purge script.
        /// </summary>
        /// <param name="versions">The versions.</param>
        /// <returns></returns>
        private string PurgeScript(IEnumerable<FragmentEntryVersionInformation> versions)
        {
            var passiveScripts = typeof(PassiveScripts);
            var sb = new StringBuilder();
            foreach (var version in versions)
            {
                try
                {
                    // A version whose content cannot be read adds nothing to the script. The other
                    // versions are still scripted.
                    sb.Append(PurgeVersionScript(passiveScripts, version));
                }
                catch (FileSystem9Exception)
                {
                    // version content was not readable
                }
            }

            return sb.ToString();
        }

        private string PurgeVersionScript(Type passiveScripts, FragmentEntryVersionInformation version)
        {
            EntryPath entryPath = null;

            var sb = new StringBuilder();

            foreach (var folder in VersionLinksOf(version))
            {
                // The script holds the backing path of the version, relative to the inner root.
                entryPath = folder;
                sb.AppendLine(Invocate(passiveScripts, "purgeVersion", "", '"' + string.Join('/', entryPath.Parts) + '"'));
            }

            foreach (var folder in FragmentsOf(version))
            {
                // Parts 1 to 3 and the name match the fragments/dir1/dir2/file layout built by
                // FragmentDirectoryName.
                sb.AppendLine(Invocate(passiveScripts, "purgeFragment", "", folder[1], folder[2], folder[3], folder.Name));
            }
            // A blank line separates the blocks of each version. ProcessPurgeLine ignores empty
            // lines.
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Invocates the specified function name with the specified parameters.
        /// </summary>
        /// <param name="anyType">Any type - used to find resources.</param>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        private static string Invocate(Type anyType, string functionName, params string[] parameters)
        {
            // The call syntax comes from text resources next to the given type, so script
            // generation follows whatever format those resources define.
            var callTemplate = anyType.LoadSiblingTextResource("FunctionCall");
            var parameterSeparator = anyType.LoadSiblingTextResource("FunctionCallParameterSeparator");

            var call = String2.Format(callTemplate, new Dictionary<string, object>
            {
                {"functionName", functionName},
                {"functionParameters", string.Join(parameterSeparator, parameters)}
            });
            return call;
        }

        /// <summary>
        /// Processes the pending purges.
        /// </summary>
        /// <returns>Number of processed purges.</returns>
        public int ProcessPendingPurges(DateTime? purgeDate = null, AbortDelegate? abort = null, EntryAccess access = EntryAccess.Delete, TransactionSource? transactionSource = null,
            IdentitySource? identitySource = null)
        {
            return SumEntriesParallel(purgeDate, abort, access, transactionSource, identitySource);
        }

        /// <summary>
        /// Enumerates the pending purge files.
        /// </summary>
        /// <param name="purgeDate">The purge date.</param>
        /// <param name="abort">The abort.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        private IEnumerable<EntryPath> EnumeratePendingPurgeFiles(DateTime? purgeDate, AbortDelegate? abort, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // no purge directory: no purge
            IEnumerable<EntryPath> directoryFiles;
            try
            {
                directoryFiles = GetInnerFileSystem().GetChildren(PurgeDirectoryName.ToRelativePath(), EntryAccess.Read).Read();
            }
            catch (FileSystem9EntryNotFoundException exception)
            {
                Log9.Write($"{PurgeDirectoryName} entry not found: no pending purge directory found ({exception.Message})");
                yield break;
            }

            // Names are sorted as plain strings. With the fixed-width date format this runs dated
            // scripts roughly oldest first. Undated scripts ("purge--...") sort before dated ones.
            var orderedDate = directoryFiles.Select(p => p.Name).OrderBy(n => n);
            foreach (var filteredFile in orderedDate)
            {
                if (abort.MustStopNow())
                    yield break;

                // Purge script names have the form "purge-{date}-{guid}.v2", so the second
                // dash-separated part is the date. An empty date part means the script was written
                // without a purge date. It then parses as DateTime default and is always due.
                var jsonDate = filteredFile.Split('-')[1];
                DateTime fileDate;
                if (string.IsNullOrEmpty(jsonDate))
                    fileDate = default;
                else if (!DateTime.TryParseExact(jsonDate, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out fileDate))
                {
                    Log9.WriteError($"Unable to parse date '{jsonDate}' in file {filteredFile}");
                    continue;
                }

                // A script dated after the requested purge date is left in place for a later run.
                // With no purge date, every script is processed.
                if (purgeDate.HasValue && fileDate > purgeDate.Value)
                {
                    Log9.WriteDebug($"File {filteredFile} skipped due to future date");
                    continue;
                }

                yield return EntryPath.Relative(PurgeDirectoryName, filteredFile);
            }
        }

        /// <summary>
        /// Processes the purge file.
        /// </summary>
        /// <param name="scriptFile">The script file.</param>
        /// <param name="processedLines">The already processed lines.</param>
        /// <param name="access">The access.</param>
        /// <param name="deletedFragments">The deleted fragments.</param>
        /// <param name="abort">The abort.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        private int ProcessPurgeFile(EntryPath scriptFile, ISet<string> processedLines, EntryAccess access, PathMarkTracker deletedFragments, AbortDelegate? abort, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            int processLineCount = 0;
            Log9.WriteDebug($"Processing purge file {scriptFile}...");
            using (var fileContent = GetInnerFileSystem().Open(scriptFile, access: EntryAccess.Read))
            using (var fileSr = new StreamReader(fileContent))
            {
                while (true)
                {
                    if (abort.MustStopNow())
                        return processLineCount;
                    var line = fileSr.ReadLine();
                    if (line == null)
                        break;
                    // A line already handled, whether in this file or in another one sharing the
                    // same set, is skipped. This keeps a version or fragment from being purged
                    // twice.
                    bool first;
                    // locking is necessary because script can be processed by multiple threads
                    lock (processedLines)
                        first = processedLines.AddOnce(line);
                    if (first)
                        processLineCount += ProcessPurgeLine(line, access, deletedFragments, transactionSource, identitySource);
                }
            }

            // The script is deleted only after every line has been read. An abort returns early
            // and keeps the file, so the purge resumes on the next run.
            GetInnerFileSystem().Delete(scriptFile, access: EntryAccess.Write);
            return processLineCount;
        }

        /// <summary>
        /// Processes the purge line.
        /// This is the real purger, pretty straightforward.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="access">The access.</param>
        /// <param name="deletedFragments">The deleted fragments.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        private int ProcessPurgeLine(string line, EntryAccess access, PathMarkTracker deletedFragments, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // Blank separator lines count as zero purges.
            if (line.IsNullOrEmpty())
                return 0;

            Log9.WriteDebug($"Processing line {line}");
            var purgeVersion = folderNameRegex.Match(line);
            // Only a successful version purge adds to the count. Fragment purges always return 0.
            if (purgeVersion.Success)
                return PurgeVersion(purgeVersion.Groups["version"].Value.TrimQuotes(), access, deletedFragments, transactionSource, identitySource) ? 1 : 0;

            var purgeFragment = hashLineRegex.Match(line);
            if (purgeFragment.Success)
            {
                PurgeFragment(purgeFragment.Groups["h1"].Value,
                    purgeFragment.Groups["h2"].Value,
                    purgeFragment.Groups["hash"].Value,
                    purgeFragment.Groups["versionLink"].Value,
                    access, transactionSource, identitySource);
                return 0;
            }

            // Lines matching neither pattern are ignored.
            return 0;
        }
    }
}
