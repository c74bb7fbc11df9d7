/*
 * Walks fragment-based version folders to find fork fragment data and to check it.
 * GetOrphanFragments maps a version's fork fragment references to paths that pair each fragment's
 * directory with the version's folder name. EnumerateForks reads each fork stored under a
 * version's content location and stamps it with the version time and encryption details.
 * EnumerateFileChecks walks the inner file system recursively and reads each version's forks
 * through EnumerateForks. It then uses GetForkPaths to find fragment data that cannot be read
 * under the check directory, and reports such versions as corrupted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
	/// <summary>
	/// A file system, based on sets of fragments
	/// </summary>
	public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider,
		IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
	{
		/// <summary>
		/// Gets the fragments referenced by the specified version.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <returns></returns>
		public IEnumerable<EntryPath> GetOrphanFragments(FragmentEntryVersionInformation version)
		{
			// When the version carries HasOnlyImmediateParts, the iterator ends before any fork is
			// read, so nothing is yielded.
			if (EnumUtility.HasAny(version.Flags, FragmentEntryVersionFlags.HasOnlyImmediateParts))
				yield break;

			foreach (var fork in version.GetForks())
			{
				if (fork.FragmentReferences is null)
					continue;
				// Distinct stops a fragment referenced twice within one fork from producing the
				// same path twice; the same fragment in two different forks is still yielded once
				// per fork.
				var fragmentReferences = fork.FragmentReferences.Distinct();
				// The folder name depends only on the version's entry and version number, so every
				// path yielded for this version shares this suffix under a different fragment
				// directory.
				var path = ComputeVersionFolderName(version.Entry, ((EntryVersionEvent)version).Version);
				foreach (var fragmentReference in fragmentReferences)
				{
					// References without a signature produce no path.
					if (fragmentReference.FragmentSignature is null)
						continue;
					var fragmentEntry = FragmentDirectoryName(fragmentReference);
					yield return fragmentEntry / path;
				}
			}
		}

		/// <summary>
		/// Gets the fragment paths of the forks that are missing.
		/// </summary>
		/// <param name="forks">The forks.</param>
		/// <param name="options">The options.</param>
		/// <returns>Missing fragment entry reference</returns>
		private IEnumerable<EntryPath> GetForkPaths(IEnumerable<FragmentEntryFork?> forks, FileSystemCheckOptions options)
		{
			foreach (var fork in forks)
			{
				var fragmentReferences = fork?.FragmentReferences;
				if (fragmentReferences is null)
					continue;
				foreach (var fragmentReference in fragmentReferences)
				{
					// A null DataPath is skipped, as is data that can be opened for reading under
					// options.Directory in the inner file system; only absent data paths are
					// yielded.
					var path = DataPath(fragmentReference);
					if (path is null || FileSystem9Extensions.Exists(GetInnerFileSystem(), options.Directory / path, EntryAccess.Read))
						continue;
					yield return path;
				}
			}
		}

		/// <summary>
		/// Enumerates all forks for specified version.
		/// </summary>
		/// <param name="versionInfo">The version.</param>
		/// <param name="allowUnencrypted">if set to <c>true</c>, unreadable forks are returned as null.</param>
		/// <param name="transactionSource">The transaction source.</param>
		/// <param name="identitySource">The identity source.</param>
		/// <returns></returns>
		/// <exception cref="System.Security.Cryptography.CryptographicException"></exception>
		internal IEnumerable<FragmentEntryFork?> EnumerateForks(FragmentEntryVersionInformation versionInfo, bool allowUnencrypted,
			TransactionSource? transactionSource, IdentitySource? identitySource)
		{
			// Deleted or corrupted versions yield no forks, and neither do entries whose path has
			// length zero.
			if (EnumUtility.HasAny(versionInfo.Flags, FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.IsPotentiallyCorruptedLegacy | FragmentEntryVersionFlags.IsCorrupted))
				yield break;
			var entry = versionInfo.Entry;
			if (entry is not null && ((EntryPath)entry).Length == 0)
				yield break;
			var (entryFileSystem, path) = ResolveContentLocation(versionInfo, transactionSource, identitySource);
			// Because this is an iterator, content resolution and any CryptographicException
			// happen only when the caller enumerates, not when the method is called.
			foreach (var child in ((IComponentSystem9)entryFileSystem).GetChildren(path, EntryAccess.Read, transactionSource, identitySource))
			{
				if (IsDotEntry(child))
					continue;
				// A null fork means the child could not be read. Each non-dot child still yields
				// exactly one item: null when allowUnencrypted is set, otherwise enumeration stops
				// with an exception whose Data holds "Regular" = true.
				var (fork, encryptionInformation) = ReadForkAndEncryption(entryFileSystem, child, transactionSource, identitySource);
				if (fork is null)
				{
					if (allowUnencrypted)
					{
						yield return null;
						continue;
					}
					throw new CryptographicException { Data = { { "Regular", true }, } };
				}
				// The fork takes the version's timestamp and the encryption information read with
				// it.
				fork.Version = (DateTime)versionInfo;
				fork.EncryptionInformation = encryptionInformation;
				yield return fork;
			}
		}

		/// <summary>
		/// Checks the versions found under the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="options">The options.</param>
		/// <returns></returns>
		private IEnumerable<FileSystemCheck> EnumerateFileChecks(EntryPath path, FileSystemCheckOptions options)
		{
			var children = ((IComponentSystem9)GetInnerFileSystem()).GetChildren(path, EntryAccess.Read);
			foreach (var (_, versionText, format, childPath) in GetPossibleVersions(children, null))
			{
				var (version, flags) = ParseVersionSpecifier(versionText, format);
				// Folder-named children are checked recursively with the same options, and their
				// checks are yielded in place.
				if (IsFolderName(versionText))
				{
					foreach (var check in EnumerateFileChecks(childPath, options))
						yield return check;
					continue;
				}

				if (EnumUtility.HasAny(flags, FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.HasOnlyImmediateParts | FragmentEntryVersionFlags.IsCorrupted) || !version.HasValue)
					continue;

				var versionInformation = new FragmentEntryVersionInformation(childPath, version.Value, flags, default(EntryVersionInformationAttributes), this, null, null);
				// ToList reads the forks once. The sealed check and the missing-path search both
				// reuse that list, and it may hold nulls for unreadable forks.
				var forks = EnumerateForks(versionInformation, true, null, null).ToList();
				// A sealed version's fork archive is rewritten only if every fork was readable, at
				// least one has encrypted fragments and an encryption key is set; a single null
				// fork skips the rewrite.
				if (EnumUtility.HasAny(flags, FragmentEntryVersionFlags.IsSealed))
				{
					if (forks.All(f => f is not null))
					{
						if (forks.Any(HasEncryptedFragments) && EncryptionKey is not null)
							WriteForkArchive(childPath, forks, null, null);
					}
				}

				var missingPaths = EnumerableExtensions.Read(GetForkPaths(forks, options));
				if (!missingPaths.Any())
					continue;
				// Missing paths are joined with commas, so missing paths a and b give the message
				// "Fragments a,b are missing".
				foreach (var check in CheckCorruptedVersion(childPath, options, $"Fragments {string.Join(',', missingPaths.Select(p => p.LiteralUri))} are missing"))
					yield return check;
			}
		}
	}
}
