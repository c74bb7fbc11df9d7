/*
 * Stores jobs as gzip-compressed JSON files in a spool directory for each job type, and a
 * background fiber hands them to registered handlers. Enqueue writes the file and caches the job
 * object and its SHA1 in fileSources, so the loop need not read the file back. ProcessLoop wakes
 * when processContinuously is signalled or after ten minutes. It then runs ProcessJobs for every
 * registered type, which deletes a file once its handler returns true or the file cannot be read.
 * DrainQueue and LightDispose coordinate with the loop through isProcessing, the paused pass
 * counter and isClosing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Cache;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using GalrozaOne.Threading;

[LightDispose]
internal sealed class AsyncJobQueue : IAutoDisposable, IDisposable
{
    private Fiber thread;
    /// <summary>
    /// Incremented at the start of every loop pass; DrainQueue compares a snapshot with it to
    /// detect that a new pass began.
    /// </summary>
    private int paused;
    private readonly int id;
    /// <summary>
    /// Set by LightDispose; ProcessJobs checks it before each entry and ends the pass early,
    /// leaving the remaining files on disk.
    /// </summary>
    private bool isClosing;
    private bool isProcessing;
    private readonly IDictionary<Type, Delegate> processors = new Dictionary<Type, Delegate>();
    private readonly ISerializer serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace,
        DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded | DataContractSerializationMapperOptions.AllowNoDataContractObjects
        | DataContractSerializationMapperOptions.MapProperties | DataContractSerializationMapperOptions.MapFields
        | DataContractSerializationMapperOptions.AllowMixJsonXmlCase | DataContractSerializationMapperOptions.BytesAsBase64String);
    /// <summary>
    /// Starts signalled, so the first pass runs at once and picks up files already spooled; being
    /// auto-reset, several Set calls before the loop waits collapse into one pass.
    /// </summary>
    private readonly AutoResetEvent processContinuously = new AutoResetEvent(true);
    /// <summary>
    /// Maps a job file path to the JobEntry written by this instance, and also serves as the lock
    /// for directory listing, file creation and directory removal.
    /// </summary>
    private readonly Hashtable fileSources = new Hashtable();

    public AsyncJobQueue(int id)
    {
        this.id = id;
        StartThread();
    }

    private static IFileSystem9 GetFileSystem()
    {
        return UnifiedFileSystem9.Local;
    }

    private void StartThread()
    {
        thread = Fiber.Start($"AsyncJobQueue#{id}", ProcessLoop, null, ThreadPriority.Normal);
    }

    public void LightDispose(bool disposing)
    {
        isClosing = true;
        // Waits, with a 300-second bound, until the current pass ends or the fiber has exited;
        // isClosing makes a running pass stop after its current entry.
        Fiber.SleepUntil(CanDispose, 1.Seconds(), 300.Seconds());
        // ProcessLoop never returns on its own, so the fiber is interrupted to end it.
        thread.Interrupt();
    }

    public bool IsProcessing()
    {
        return isProcessing;
    }

    private void SetProcessing(bool processing)
    {
        isProcessing = processing;
    }

    public void RegisterHandler<TJob>(Func<TJob, byte[], bool> processor)
    {
        // A later registration for the same job type replaces the earlier handler.
        lock (processors)
            processors[typeof(TJob)] = processor;
        // Signals the loop so jobs already spooled for this type are sent without waiting for the
        // ten-minute timeout.
        processContinuously.Set();
    }

    /// <summary>
    /// Adds a new job to the queue
    /// </summary>
    /// <param name="job">The job.</param>
    /// <param name="process">if set to <c>true</c> [process].</param>
    public void Enqueue<TJob>(TJob job, bool process)
    {
        // With process false the job waits for the next signalled pass or the loop's ten-minute
        // timeout.
        WriteJob(job, typeof(TJob));
        if (process)
            processContinuously.Set();
    }

    public void DrainQueue(bool wait)
    {
        // Emptying the cache makes the next pass deserialize every job from its file instead of
        // using objects kept from Enqueue.
        if (wait)
            lock (fileSources)
                fileSources.Clear();

        if (!IsProcessing())
        {
            // When the loop increments paused, the signalled pass has started; that wait is
            // bounded at ten seconds.
            var sleepCount = paused;
            processContinuously.Set();
            GalrozaOne.Threading.Fiber.SleepUntil(() => sleepCount != paused, 1.Seconds(), 10.Seconds());
        }
        // Then waits, with a 300-second bound, until no pass is running, including one that was
        // already in progress.
        GalrozaOne.Threading.Fiber.SleepUntil(CanSuspend, 1.Seconds(), 300.Seconds());
    }

    private void ProcessLoop()
    {
        while (true)
        {
            var waitTime = 10.Minutes();
            // The timeout retries spooled jobs every ten minutes even when nobody signals.
            processContinuously.WaitOne(waitTime);
            SetProcessing(true);
            paused++;

            try
            {
                ICollection<Type> allTypes;
                // Copying the keys lets handlers register during a pass without disturbing the
                // enumeration.
                lock (processors)
                    allTypes = new List<Type>(processors.Keys);
                allTypes.ForEach(ProcessJobs);
            }
            catch (Exception ex)
            {
                // An exception ends only this pass; the loop goes back to waiting.
                Log9.WriteError($"Unhandled exception while processing queue #{id}: {ex}");
            }

            SetProcessing(false);
        }
    }

    private void ProcessJobs(Type jobType)
    {
        var queueDirectory = GetQueueDirectory(jobType);
        EntryPath[] entries;
        lock (fileSources)
        {
            // A type with nothing spooled has no directory and is skipped.
            if (!GetFileSystem().Exists(queueDirectory, EntryAccess.Read))
                return;

            // will change as long as we iterate
            entries = GetFileSystem().GetChildren(queueDirectory, EntryAccess.Read).ToArray();
        }
        foreach (var entry in entries)
        {
            if (isClosing)
                break;

            var fileSource = GetFileSource(jobType, entry);
            Log9.WriteDebug($"Sending queue #{id} job {jobType} (at '{entry}')");
            // An unreadable file (null) is deleted like a sent job; a handler that returns false
            // or throws leaves the file for a later pass.
            if (fileSource == null || SendJob(fileSource.Job, fileSource.Hash, jobType))
            {
                lock (fileSources)
                    fileSources.Remove(entry);
                try
                {
                    GetFileSystem().Remove(entry, EntryAccess.Write);
                }
                catch (GalrozaOne.IO.FS9.Exceptions.FileSystem9Exception ex)
                {
                    Log9.WriteError($"Error while deleting queue #{id} file {entry}: {ex}");
                }
            }
        }
        lock (fileSources)
            GetFileSystem().TryRemove(queueDirectory, EntryAccess.Write);
    }

    private bool SendJob(object job, byte[] sha1, Type jobType)
    {
        try
        {
            Delegate processor;
            lock (processors)
                processor = processors[jobType];
            // The handler receives the job and the SHA1 of the compressed file bytes, and returns
            // whether the job is done.
            return (bool)processor.DynamicInvoke(job, sha1);
        }
        catch (Exception ex)
        {
            Log9.WriteWarning($"Exception while sending queue #{id} job: {ex}");
            // Failures count as not sent, so the job stays queued.
            return false;
        }
    }

    private static EntryPath GetQueueDirectory(Type jobType)
    {
        var cacheableJobAttribute = jobType.GetCustomAttribute<JobIDAttribute>();
        // The type's JobIDAttribute ID names its spool subdirectory, so a type without the
        // attribute throws here.
        if (cacheableJobAttribute == null)
            throw new MisconceptionException((ExceptionCode)"E0180");
        return ServiceProviderUtility.AsService<ISpecialDirectoriesFileSystem9>(GetFileSystem()).GetSpoolDirectory() / EntryPath.GetNice(cacheableJobAttribute.ID, false);
    }

    private void WriteJob(object job, Type jobType)
    {
        lock (fileSources)
        {
            var path = GetQueueDirectory(jobType) / $"{Guid.NewGuid():N}.json.gz";
            WriteJob(job, jobType, path);
        }
    }

    private void WriteJob(object job, Type jobType, EntryPath path)
    {
        lock (fileSources)
        {
            using var stream = GetFileSystem().Create(path);
            // The CryptoStream passes bytes to the file unchanged while SHA1 hashes them, so the
            // hash covers the compressed bytes as stored.
            using var cryptoStream = GetSha1CryptoStream(stream, true, out var sha1Getter);
            // Disposing the GZipStream also disposes the CryptoStream beneath it, which finalizes
            // the SHA1 before sha1Getter is called.
            using (var gzipStream = new GZipStream(cryptoStream, CompressionMode.Compress))
                serializer.Serialize(gzipStream, job, jobType);
            fileSources[path] = new JobEntry { Job = job, Hash = sha1Getter() };
        }
    }

    private static Stream GetSha1CryptoStream(Stream stream, bool writing, out Func<byte[]> sha1Getter)
    {
        var transform = SHA1.Create();
        var cryptoStream = new CryptoStream(stream, transform, writing ? CryptoStreamMode.Write : CryptoStreamMode.Read);
        sha1Getter = () => transform.Hash;
        return cryptoStream;
    }

    private JobEntry GetFileSource(Type jobType, EntryPath path)
    {
        lock (fileSources)
        {
            // Hashtable returns null for a missing key, so the cast yields null instead of
            // throwing.
            var jobFileSource = fileSources[path] as JobEntry;
            if (jobFileSource != null)
                return jobFileSource;

            try
            {
                using (var decompressStream = GetFileSystem().Open(path, null, EntryAccess.Read))
                using (var sha1Stream = GetSha1CryptoStream(decompressStream, false, out var sha1Getter))
                {
                    object job;
                    using (var stream = new GZipStream(sha1Stream, CompressionMode.Decompress))
                        job = serializer.Deserialize(stream, jobType);
                    // This result is not stored in fileSources, so every pass reads and
                    // deserializes the file again.
                    return new JobEntry { Job = job, Hash = sha1Getter() };
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (InvalidDataException)
            {
            }
            catch (FormatException)
            {
            }
            // Corrupt or undeserializable files end here, and null makes ProcessJobs delete them.
            return null;
        }
    }

    private bool CanDispose()
    {
        // Also true once the fiber has exited, because an ended loop can no longer clear
        // isProcessing.
        return !IsProcessing() || thread.HasExited;
    }

    private bool CanSuspend()
    {
        return !IsProcessing();
    }

    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }

    private sealed class JobEntry
    {
        public object Job;
        public byte[] Hash;
    }
}
