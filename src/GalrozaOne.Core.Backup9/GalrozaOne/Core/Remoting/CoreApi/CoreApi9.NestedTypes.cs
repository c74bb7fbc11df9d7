/*
 * Holds the small helper types that CoreApi9 uses as predicates, selectors and projections in its
 * LINQ queries. Each instance captures the state a query needs, such as a file system, branding
 * settings, a target version or header text, so that one of its methods can be passed as a
 * delegate. Several static delegate fields on EntryConverters hold selectors for reuse, and the
 * culture enumerator fills one of them on first use. PreferredCultureEnumerator is a hand-written
 * iterator that turns an HTTP preference header into known cultures, highest weight first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Security;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Server;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using EntryAccess = GalrozaOne.IO.FS9.EntryAccess;
using Strings = GalrozaOne.Core.Utility.Log9EntryLocales;
using EntryVersionEvent = GalrozaOne.IO.FS9.EntryVersionEvent;
using EntryVersionInformation = GalrozaOne.IO.FS9.EntryVersionInformation;
using File = GalrozaOne.Backup.Api.Data.File;
using System.Threading;

namespace GalrozaOne.Core.Remoting.CoreApi
{
    public abstract partial class CoreApi9 : ICoreApi9, IAgentCoreVersionApi9
    {
        private sealed partial class AccountSetFilter
        {
            /// <summary>
            /// True when the account is absent from ExcludedAccounts, so it can serve as a Where
            /// predicate that drops excluded accounts.
            /// </summary>
            internal bool IsNotExcluded(GalrozaOne.Core.Objects.Security.AccountName accountName)
            {
                return !ExcludedAccounts.Contains(accountName);
            }

            /// <summary>
            /// True when the account is absent from IncludedAccounts, so the result is the negation
            /// of membership and not a keep filter.
            /// </summary>
            internal bool IsNotIncluded(GalrozaOne.Core.Objects.Security.AccountName accountName)
            {
                return !IncludedAccounts.Contains(accountName);
            }
        }

        private static class StorageFilters
        {
            public static Func<StorageUnit, bool> StorageUnitFilter;
        }

        [Serializable]
        private sealed class EntryConverters
        {
            /// <summary>
            /// A single shared instance whose methods are bound as delegates, so those delegates
            /// need no per-call state.
            /// </summary>
            public static readonly EntryConverters Instance = new EntryConverters();
            /// <summary>
            /// Static delegate slots; the culture enumerator fills PreferenceWeight with
            /// Instance.GetWeight the first time it finds the slot null and reuses it afterwards.
            /// </summary>
            public static Func<EntryPath, bool> EntryPathFilter;
            public static Func<EntryPath, AnyPath> EntryPathToAnyPath;
            public static Func<EntryPath, string> EntryPathToName;
            public static Func<EntryPath, AccountDetails> EntryPathToHolder;
            public static Func<EntryVersionInformation, EntryVersionInformation> VersionIdentity;
            public static Func<EntryVersionInformation, System.DateTime> VersionDateSelector;
            public static Func<EntryVersionInformation, FileVersion> VersionToFileVersion;
            public static Func<EntryVersionInformation, bool> IsVersionFlagged;
            public static Func<EntryVersionInformation, bool> IsVersionAttributeSet;
            public static Func<EntryVersionInformation, bool> IsVersionEntryFile;
            public static Func<EntryVersionInformation, bool> IsVersionDirectory;
            public static Func<HttpHeader.Preference, double> PreferenceWeight;
            public static Func<AccountState, GalrozaOne.Core.Objects.Security.AccountName> AccountNameSelector;
            public static Func<GalrozaOne.Server.Objects.Lock, bool> LockFilter;

            /// <summary>
            /// Matches on the start of the entry's name only, against the AccountDataFileNamePrefix
            /// constant of CoreApi9.
            /// </summary>
            internal bool IsAccountDataFile(EntryPath entryPath)
            {
                return entryPath.Name.StartsWith(AccountDataFileNamePrefix);
            }

            internal AnyPath ToAnyPath(EntryPath entryPath)
            {
                return (AnyPath)entryPath;
            }

            internal AccountDetails CreateEntryHolder(EntryPath entryPath)
            {
                return new AccountDetails { Path = entryPath };
            }

            internal System.DateTime GetVersionDate(EntryVersionInformation version)
            {
                // Casts to EntryVersionEvent, so a version object of any other runtime type throws
                // InvalidCastException.
                return ((EntryVersionEvent)version).Version;
            }

            internal FileVersion ToFileVersion(EntryVersionInformation version)
            {
                // Maps a version to Deleted when its State carries the Deleted flag and to
                // Standard otherwise; the timestamp is copied unchanged.
                return new FileVersion
                {
                    Type = EnumUtility.HasAny<EntryState>(((EntryVersionEvent)version).State, EntryState.Deleted) ? FileVersionType.Deleted : FileVersionType.Standard,
                    Version = ((EntryVersionEvent)version).Version,
                };
            }

            internal bool IsDirectoryVersion(EntryVersionInformation version)
            {
                return version.IsDirectory;
            }

            internal bool IsExtendedAttributeSet(EntryVersionInformation version)
            {
                // Tests only the Inferred flag of ExtendedAttributes; the next method performs the
                // same test.
                return EnumUtility.HasAny<EntryVersionInformationAttributes>(version.ExtendedAttributes, EntryVersionInformationAttributes.Inferred);
            }

            internal bool HasExtendedAttributeSet(EntryVersionInformation version)
            {
                return EnumUtility.HasAny<EntryVersionInformationAttributes>(version.ExtendedAttributes, EntryVersionInformationAttributes.Inferred);
            }

            internal double GetWeight(HttpHeader.Preference preference)
            {
                return preference.Weight;
            }

            internal GalrozaOne.Core.Objects.Security.AccountName GetAccountName(AccountState accountState)
            {
                return accountState.AccountName;
            }
        }

        private sealed class PathSource
        {
            /// <summary>
            /// Text that CreatePathHolder turns into a relative path each time it is called.
            /// </summary>
            public string PathText;

            internal AccountDetails CreatePathHolder()
            {
                return new AccountDetails { Path = PathText.ToRelativePath() };
            }
        }

        private sealed class BrandingContext
        {
            public BrandingConfiguration Branding;
            public IFileSystem9 FileSystem;

            internal bool IsReportLogo(EntryPath entryPath)
            {
                // The comparison is ordinal and ignores case, so a logo base name of "logo"
                // matches "LOGO.png" and "logo-old.jpg" alike.
                return entryPath.Name.StartsWith(Branding.ReportLogoBaseName, StringComparison.OrdinalIgnoreCase);
            }

            internal void TryDeleteEntry(EntryPath entryPath)
            {
                // Passes no date and EntryAccess.None to TryDelete, and does not report or act on
                // the outcome.
                FileSystem9Extensions.TryDelete(FileSystem, (AnyPath)entryPath, default(System.DateTime?), EntryAccess.None);
            }
        }

        private sealed class VersionFilter
        {
            public System.DateTime TargetVersion;

            internal bool MatchesVersion(EntryVersionInformation version)
            {
                // DateTime equality compares ticks and ignores Kind, so the version must match the
                // target to the tick.
                return ((EntryVersionEvent)version).Version == TargetVersion;
            }
        }

        private sealed class FileLoader
        {
            public GetFileFlags FileFlags;
            public IFileSystem9 FileSystem;

            internal File LoadFile(EntryPath entryPath)
            {
                // Binds the captured flags and file system, so the method can be handed to a
                // Select as a Func of EntryPath to File.
                return CoreApi9.GetFile(entryPath, FileFlags, FileSystem);
            }
        }

        private sealed partial class PreferredCultureEnumerator : System.Collections.Generic.IEnumerable<CultureInfo>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<CultureInfo>, System.Collections.IEnumerator, System.IDisposable
        {
            /// <summary>
            /// Iterator state: -2 means a new sequence not yet enumerated, 0 means ready to start,
            /// -3 means inside the preference loop, 1 means a culture was just yielded, and -1
            /// means finished.
            /// </summary>
            private int state;
            private CultureInfo currentCulture;
            private int initialThreadId;
            private string headerValue;
            public string HeaderText;
            private System.Collections.Generic.IEnumerator<HttpHeader.Preference> preferenceEnumerator;

            [System.Diagnostics.DebuggerHidden]
            public PreferredCultureEnumerator(int initialState)
            {
                // The creating thread is recorded so that GetEnumerator can return this same
                // object only when it is called on that thread.
                state = initialState;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                bool handled = false;
                try
                {
                    if (state == 0)
                    {
                        state = -1;
                        // The weight selector is read from the shared slot and created only when
                        // the slot is still null.
                        Func<HttpHeader.Preference, double> weightSelector = EntryConverters.PreferenceWeight;
                        if (weightSelector == null)
                        {
                            weightSelector = EntryConverters.Instance.GetWeight;
                            EntryConverters.PreferenceWeight = weightSelector;
                        }

                        // OrderByDescending is stable, so preferences of equal weight keep their
                        // header order; if en-US is given weight 0.9 and fr weight 0.5, en-US is
                        // tried first.
                        preferenceEnumerator = HttpHeader.GetPreferences(headerValue).OrderByDescending(weightSelector).GetEnumerator();
                        state = -3;
                    }
                    else if (state == 1)
                    {
                        // Resuming after a yield just moves back into the loop, which continues
                        // with the next preference.
                        state = -3;
                    }
                    else
                    {
                        // Any other state means the enumeration is already over, so MoveNext keeps
                        // returning false.
                        handled = true;
                        return false;
                    }

                    while (preferenceEnumerator.MoveNext())
                    {
                        HttpHeader.Preference preference = preferenceEnumerator.Current;
                        CultureInfo culture = null;
                        try
                        {
                            // Preference values that are not known culture names throw
                            // CultureNotFoundException, which is swallowed so that the entry is
                            // skipped.
                            culture = CultureInfo.GetCultureInfo(preference.Value);
                        }
                        catch (CultureNotFoundException)
                        {
                        }

                        if (culture != null)
                        {
                            currentCulture = culture;
                            state = 1;
                            handled = true;
                            return true;
                        }
                    }

                    // Once the preferences are used up, the inner enumerator is disposed and
                    // cleared, and the state becomes -1.
                    DisposeEnumerator();
                    preferenceEnumerator = null;
                    handled = true;
                    return false;
                }
                finally
                {
                    // handled stays false only when an exception leaves the block, so the
                    // enumerator is disposed before that exception propagates.
                    if (!handled)
                    {
                        ((System.IDisposable)this).Dispose();
                    }
                }
            }

            private void DisposeEnumerator()
            {
                // Setting -1 first means that any later MoveNext call returns false.
                state = -1;
                if (preferenceEnumerator != null)
                {
                    preferenceEnumerator.Dispose();
                }
            }

            CultureInfo System.Collections.Generic.IEnumerator<CultureInfo>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return currentCulture;
                }
            }

            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                // The sequence cannot be restarted; call GetEnumerator again to get a fresh pass.
                throw new System.NotSupportedException();
            }

            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return currentCulture;
                }
            }

            [System.Diagnostics.DebuggerHidden]
            System.Collections.Generic.IEnumerator<CultureInfo> System.Collections.Generic.IEnumerable<CultureInfo>.GetEnumerator()
            {
                PreferredCultureEnumerator enumerator;
                // The first call on the creating thread reuses this object; any other call gets a
                // new instance starting at state 0, so parallel enumerations do not share state.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new PreferredCultureEnumerator(0);
                }

                // The header is copied into the enumerator at this point, so changing HeaderText
                // later affects only enumerators obtained after the change.
                enumerator.headerValue = HeaderText;
                return enumerator;
            }

            [System.Diagnostics.DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((System.Collections.Generic.IEnumerable<CultureInfo>)this).GetEnumerator();
            }
        }

        private sealed class AccountNodeRequest : AccountKey
        {
            private readonly GalrozaOne.Core.Objects.Security.CoreAccount Account;
            private readonly ServerNodes Nodes;

            /// <summary>
            /// Passes the account's name and the key to the AccountKey base; a null account throws
            /// NullReferenceException before any field is set.
            /// </summary>
            public AccountNodeRequest(GalrozaOne.Core.Objects.Security.CoreAccount account, ServerNodes nodes, string key) : base(account.AccountName, key)
            {
                Account = account;
                Nodes = nodes;
            }

            public GalrozaOne.Core.Objects.Security.CoreAccount GetCoreAccount()
            {
                return Account;
            }

            public ServerNodes GetNodes()
            {
                return Nodes;
            }
        }

        private sealed class AccountDetails
        {
            /// <summary>
            /// Set by the path holder factories; Content is not assigned by any code in this file.
            /// </summary>
            public EntryPath Path;
            public byte[] Content;
        }
    }
}
