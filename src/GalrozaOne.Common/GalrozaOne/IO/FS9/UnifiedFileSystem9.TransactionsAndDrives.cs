using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// This is a 9th version Unified file system.
/// </summary>
public partial class UnifiedFileSystem9 : IFileSystem9
{
   #region Events

   #region EntryChanged

   /// <summary>
   /// Occurs when a file system entry is changed by another process.
   /// </summary>
   public event EventHandler<NotifyFileSystem9EventArgs> EntryChanged
   {
      // Lock-free subscription: Delegate.Combine builds a new delegate, and the exchange only
      // succeeds if no other thread replaced the handler since it was read, otherwise the loop
      // retries so no concurrent subscription is lost.
      add
      {
         EventHandler<NotifyFileSystem9EventArgs> current, updated;
         do
         {
            current = entryChangedHandler;
            updated = (EventHandler<NotifyFileSystem9EventArgs>)Delegate.Combine(current, value);
         } while (Interlocked.CompareExchange(ref entryChangedHandler, updated, current) != current);
      }
      // Same retry loop as add; removing a handler that is not subscribed leaves the delegate
      // unchanged, and removing the last one sets it to null.
      remove
      {
         EventHandler<NotifyFileSystem9EventArgs> current, updated;
         do
         {
            current = entryChangedHandler;
            updated = (EventHandler<NotifyFileSystem9EventArgs>)Delegate.Remove(current, value);
         } while (Interlocked.CompareExchange(ref entryChangedHandler, updated, current) != current);
      }
   }
   #endregion

   #region DataWritten

   /// <summary>
   /// Occurs when data is written.
   /// </summary>
   public event EventHandler<IOEventArgs> DataWritten
   {
      // No handler is stored here; the subscription is forwarded to every audit component present
      // at this moment, so a component added later does not receive it.
      add
      {
         foreach (var auditFileSystem9 in componentSystems.OfService<IAuditFileSystem9>())
            auditFileSystem9.DataWritten += value;
      }
      remove
      {
         foreach (var auditFileSystem9 in componentSystems.OfService<IAuditFileSystem9>())
            auditFileSystem9.DataWritten -= value;
      }
   }

   /// <summary>
   /// Occurs when data is read.
   /// </summary>
   public event EventHandler<IOEventArgs> DataRead
   {
      add
      {
         foreach (var auditFileSystem9 in componentSystems.OfService<IAuditFileSystem9>())
            auditFileSystem9.DataRead += value;
      }
      remove
      {
         foreach (var auditFileSystem9 in componentSystems.OfService<IAuditFileSystem9>())
            auditFileSystem9.DataRead -= value;
      }
   }

   /// <summary>
   /// Raises the <see cref="DataWritten" /> event.
   /// </summary>
   /// <param name="args">The <see cref="IOEventArgs" /> instance containing the event data.</param>
   public void OnDataWrittenWithHandler(IOEventArgs args)
   {
      // Raised on every audit component; with none, nothing happens.
      foreach (var auditFileSystem9 in componentSystems.OfService<IAuditFileSystem9>())
         auditFileSystem9.OnDataWrittenWithHandler(args);
   }
   #endregion
   #endregion

   /// <summary>
   /// Gets the tools directory (where the tools are installed).
   /// </summary>
   /// <param name="toolRelativePath">The tool relative path.</param>
   /// <returns></returns>
   public EntryPath GetExtensionsDirectory(EntryPath toolRelativePath = null)
   {
      // Null when no special directories component is available.
      return SpecialDirectories?.GetExtensionsDirectory(toolRelativePath);
   }

   #region ITransactionFileSystem9
   /// <summary>
   /// Determines whether this file system has pending transactions.
   /// </summary>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   ///   <c>true</c> if transaction are pending; otherwise, <c>false</c>.
   /// </returns>
   public bool Pending(TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // Any stops at the first pending component; with no transaction components the result is
      // false.
      return
        fileSystems.OfService<ITransactionFileSystem9>().Any(f => f.Pending(transactionSource, identitySource));
   }

   /// <summary>
   /// Commits pending transactions, clears them.
   /// </summary>
   /// <param name="commitOptions">Commit options.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   public void Commit(TransactionCommitOptions commitOptions = TransactionCommitOptions.None, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // Components commit in sequence; an exception from one leaves the following ones
      // uncommitted.
      foreach (var transactionFileSystem in fileSystems.OfService<ITransactionFileSystem9>())
         transactionFileSystem.Commit(commitOptions, transactionSource, identitySource);
   }


   /// <summary>
   /// Rollbacks pending transactions, clears them.
   /// </summary>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   public void Rollback(TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      foreach (var transactionFileSystem in fileSystems.OfService<ITransactionFileSystem9>())
         transactionFileSystem.Rollback(transactionSource, identitySource);
   }

   /// <summary>
   /// Gets the committed transactions.
   /// </summary>
   /// <returns></returns>
   public ImmutableArray<(TransactionSource, IdentitySource)> GetCommittedTransactions()
   {
      // ToArray yields a fresh array that nothing else references, which lets AsImmutableArray
      // wrap it without copying.
      return ImmutableCollectionsMarshal.AsImmutableArray(fileSystems.OfService<ITransactionFileSystem9>().SelectMany(f => (IEnumerable<(TransactionSource, IdentitySource)>)f.GetCommittedTransactions()).ToArray());
   }
   #endregion

   #region IServiceProvider
   public object GetService(Type serviceType)
   {
      // Returns this unified system only when it implements the requested interface and at least
      // one component backs it, so a service with no component behind it reports as unavailable.
      if (!GetType().GetInterfaces().Contains(serviceType))
         return null;
      if (!componentSystems.Any(cs => serviceType.IsInstanceOfType(cs)))
         return null;
      return this;
   }
   #endregion

   #region IDriveFileSystem9
   /// <summary>
   /// Gets all drives.
   /// </summary>
   /// <param name="referencePath">The reference path.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   /// IEnumerable{EntryPath}.
   /// </returns>
   public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // When no component matches exactly, every file system is queried and the results are
      // concatenated; this fallback call passes only the path, without the transaction and
      // identity sources.
      var (fileSystem, path) = ResolveComponentAndPath(referencePath, null, LookupMode.Exact);
      var noDrives = Array.Empty<EntryPath>();
      if (fileSystem == null)
         return fileSystems.SelectMany(fs => fs.AsService<IDriveFileSystem9>()?.GetDrivesBelow(path) ?? noDrives);
      return
         fileSystem.AsService<IDriveFileSystem9>()?.GetDrivesBelow(path, transactionSource, identitySource)
         ?? noDrives;
   }

   /// <summary>
   /// Gets the volumes.
   /// </summary>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   /// IEnumerable{DriveInformation}.
   /// </returns>
   public IEnumerable<DriveInformation> GetVolumes(TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // A fixed local file path with ancestor lookup picks the component owning the local file
      // root; only its volumes are returned, and none yields an empty sequence.
      var emptyPath = EntryPath.Absolute("localhost", "file");
      var ancestorFileSystem = GetFileSystemForPath(emptyPath, null, null, LookupMode.Ancestor);
      return
         ancestorFileSystem?.AsService<IDriveFileSystem9>()?.GetVolumes(transactionSource, identitySource)
         ?? Array.Empty<DriveInformation>();
   }

   /// <summary>
   /// Gets the owner drive.
   /// </summary>
   /// <param name="referencePath">The reference path.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   /// EntryPath.
   /// </returns>
   public EntryPath GetOwnerDrive(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // Ancestor lookup lets any path below a component's root resolve to that component.
      var (fileSystem, path) = ResolveComponentAndPath(referencePath, null, LookupMode.Ancestor);
      if (fileSystem == null)
         return null;
      return fileSystem.AsService<IDriveFileSystem9>()?.GetOwnerDrive(path, transactionSource, identitySource);
   }

   /// <summary>
   /// Gets the drive information.
   /// </summary>
   /// <param name="anyPath">The path.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   /// DriveInformation.
   /// </returns>
   public DriveInformation GetDriveInformation(AnyPath anyPath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      var (fileSystem, path) = ResolveComponentAndPath(anyPath, null, LookupMode.Ancestor);
      if (fileSystem == null)
         return null;
      return fileSystem.AsService<IDriveFileSystem9>()?.GetDriveInformation(path, transactionSource, identitySource);
   }

   /// <summary>
   /// Mounts a volume in the current file system.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <param name="mountPath">The mount path.</param>
   /// <param name="access">The access.</param>
   /// <param name="temporary">if set to <c>true</c> the mount will be temporary.</param>
   /// <returns></returns>
   public EntryPath MountVolume(VolumeID volumeID, EntryPath mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true)
   {
      // Without a mount path, Select is lazy, so components are asked in order and the first
      // non-null mount path stops the search; later components never mount the volume.
      if (mountPath == null)
         return
            fileSystems
               .OfType<IDriveFileSystem9>()
               .Select(fs => fs.MountVolume(volumeID, access: access, temporary: temporary))
               .FirstOrDefault(path => path != null);
      var (fileSystem, path) = ResolveComponentAndPath(mountPath, null, LookupMode.Ancestor);
      if (fileSystem == null)
         return null;
      return fileSystem.AsService<IDriveFileSystem9>()?.MountVolume(volumeID, path, access, temporary);
   }


   /// <summary>
   /// Unmounts a volume in the current file system.
   /// </summary>
   /// <param name="mountPath">The mount path.</param>
   public void UnmountVolume(EntryPath mountPath)
   {
      var (fileSystem, path) = ResolveComponentAndPath(mountPath, null, LookupMode.Ancestor);
      if (fileSystem != null)
         fileSystem.AsService<IDriveFileSystem9>()?.UnmountVolume(path);
   }

   /// <summary>
   /// Loads the encryption key.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <returns>
   /// Encryption key.
   /// </returns>
   public string LoadEncryptionKey(VolumeID volumeID)
   {
      // First non-null key wins; later components are not queried.
      return
        fileSystems.OfType<IDriveFileSystem9>().Select(fs => fs.LoadEncryptionKey(volumeID)).FirstOrDefault(key => key != null);
   }

   /// <summary>
   /// Determines whether the volume is locked.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <returns>
   /// <c>true</c> if the volume is locked; otherwise, <c>false</c>.
   /// </returns>
   public bool IsVolumeLocked(VolumeID volumeID)
   {
      // FirstOrDefault over booleans: true as soon as any component reports locked, false when
      // none does or there are no drive components.
      return fileSystems.OfType<IDriveFileSystem9>().Select(fs => fs.IsVolumeLocked(volumeID)).FirstOrDefault(locked => locked);
   }

   /// <summary>
   /// Locks the volume.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   public void LockVolume(VolumeID volumeID)
   {
      // Applied to every drive component without stopping early, since any of them may hold the
      // volume.
      fileSystems.OfType<IDriveFileSystem9>().ForEach(fs => fs.LockVolume(volumeID));
   }

   /// <summary>
   /// Unlocks the volume.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <param name="encryptionKey">The encryption key.</param>
   /// <param name="temporary">if set to <c>true</c> the unlock is temporary and no key is stored.</param>
   public void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true)
   {
      fileSystems.OfType<IDriveFileSystem9>().ForEach(fs => fs.UnlockVolume(volumeID, encryptionKey, temporary));
   }

   /// <summary>
   /// Determines whether the volume is plugged.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <returns>
   /// <c>true</c> if the volume is plugged; otherwise, <c>false</c>.
   /// </returns>
   public bool IsVolumePlugged(VolumeID volumeID)
   {
      // True as soon as any component reports the volume plugged; false with no drive components.
      return fileSystems.OfType<IDriveFileSystem9>().Select(fs => fs.IsVolumePlugged(volumeID)).FirstOrDefault(plugged => plugged);
   }

   /// <summary>
   /// Plugs the volume.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   /// <param name="temporary">if set to <c>true</c> the plug is temporary and no password is stored.</param>
   public void PlugVolume(VolumeID volumeID, bool temporary = true)
   {
      fileSystems.OfType<IDriveFileSystem9>().ForEach(fs => fs.PlugVolume(volumeID, temporary));
   }

   /// <summary>
   /// Unplugs the volume.
   /// </summary>
   /// <param name="volumeID">The volume ID.</param>
   public void UnplugVolume(VolumeID volumeID)
   {
      fileSystems.OfType<IDriveFileSystem9>().ForEach(fs => fs.UnplugVolume(volumeID));
   }
   #endregion

   #region IDisplayInformationFileSystem9
   /// <summary>
   /// Gets the display information.
   /// </summary>
   /// <param name="path">The path.</param>
   /// <param name="preferredIconSize">Size of the preferred icon.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <param name="cultureInfos">The culture infos.</param>
   /// <returns></returns>
   public EntryDisplayInformation GetDisplayInformation(AnyPath path,
      int preferredIconSize = 16,
      IdentitySource identitySource = null,
      IEnumerable<CultureInfo> cultureInfos = null)
   {
      // if there's a bottom name, try to obtain the host
      if (ParseEntryPath(path) is { } bottomPath)
         if (bottomPath.Length == 1)
            return fileSystems.Select(fs => fs.AsService<IDisplayInformationFileSystem9>()?.GetDisplayInformation(path, preferredIconSize, identitySource, cultureInfos)).FirstOrDefault(edi => edi != null);
      // Single-element paths are handled above by asking every file system; others need an exact
      // component match.
      var (fileSystem, remainingPath) = ResolveComponentAndPath(path, null, LookupMode.Exact);
      if (fileSystem == null)
         return null;
      // A resolved component without display support yields empty display information rather than
      // null; null is kept for paths no component owns.
      return fileSystem.AsService<IDisplayInformationFileSystem9>()?.GetDisplayInformation(remainingPath, preferredIconSize, identitySource, cultureInfos) ?? new EntryDisplayInformation(null, null, null);
   }
   #endregion

   #region IHostDiscoveryFileSystem9
   /// <summary>
   /// Gets or sets whether hosts are discovered.
   /// </summary>
   public bool DiscoverHosts
   {
      // All returns true when no component supports host discovery; the setter applies the value
      // to every component.
      get => fileSystems.OfService<IHostDiscoveryFileSystem9>().All(fs => fs.DiscoverHosts);
      set => fileSystems.OfService<IHostDiscoveryFileSystem9>().ForEach(fs => fs.DiscoverHosts = value);
   }
   #endregion

   #region IPurgeFileSystem9
   /// <summary>
   /// Purges the version.
   /// </summary>
   /// <param name="versions">The versions.</param>
   /// <param name="purgeDate">The date limit for purging.</param>
   /// <param name="access">The access.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>
   /// Purged versions
   /// </returns>
   public IEnumerable<AnyVersion> Purge(IEnumerable<AnyVersion> versions, DateTime? purgeDate, EntryAccess access = EntryAccess.ReadWrite, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // Each version is resolved to its owning component by exact lookup, then versions are
      // grouped per component so each component receives one batch; groups follow first appearance
      // and keep input order inside.
      var dispatchedVersions = versions.Select(a => new { a, af = ResolveComponentAndPath(a.Path, null, LookupMode.Exact) });
      var fileSystemVersions = dispatchedVersions.Select(a => new { FileSystem = a.af.Item1, Version = a.a });
      var groupByFilesystem = fileSystemVersions.GroupBy(a => a.FileSystem, a => new { FileSystem = a.FileSystem, Version = a.Version });
      var purged = new List<AnyVersion>();
      foreach (var fileSystemGrouping in groupByFilesystem)
      {
         // A component without a purge service drops its versions from the result.
         var fileSystemPurged = fileSystemGrouping.Key.AsService<IPurgeFileSystem9>()?.Purge(fileSystemGrouping.Select(v => v.Version), purgeDate, access, transactionSource, identitySource);
         if (fileSystemPurged != null)
            purged.AddRange(fileSystemPurged);
      }

      // The list is filled before returning, so all purges have run by the time the caller gets
      // it, unlike a deferred query.
      return purged;
   }

   /// <summary>
   /// Processes pending purges (previously scheduled for later).
   /// </summary>
   /// <param name="purgeDate">The purge date.</param>
   /// <param name="abort">The abort delegate.</param>
   /// <param name="access">The access rights.</param>
   /// <param name="transactionSource">The transaction source.</param>
   /// <param name="identitySource">The identity source.</param>
   /// <returns>Number of entries that were purged.</returns>
   public int ProcessPendingPurges(DateTime? purgeDate = null, AbortDelegate abort = null, EntryAccess access = EntryAccess.ReadWrite, TransactionSource transactionSource = null, IdentitySource identitySource = null)
   {
      // Counts from all purge-capable components are summed, each receiving the same abort
      // delegate; components without purge support are skipped.
      var purgedCount = 0;
      foreach (var fs in fileSystems)
         fs.IfService<IPurgeFileSystem9>(
            f => purgedCount += f.ProcessPendingPurges(purgeDate, abort, access, transactionSource, identitySource)
         );
      return purgedCount;
   }
   #endregion
}
