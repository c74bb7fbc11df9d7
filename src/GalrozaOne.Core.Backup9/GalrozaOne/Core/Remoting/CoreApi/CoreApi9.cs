using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api;
using static GalrozaOne.Backup.Api.Core;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;
using GalrozaOne.Core.Security.Keyrings;
using GalrozaOne.Core.Utility;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Server.Data;
using GalrozaOne.Core.Utility;
using GalrozaOne.Server;
using GalrozaOne.Core.Update;
using File = GalrozaOne.Backup.Api.Data.File;

namespace GalrozaOne.Core.Remoting.CoreApi
{
    public abstract partial class CoreApi9 : ICoreApi9
    {
        /// <summary>
        /// Gets the server nodes of an account.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns></returns>
        private ServerNodes GetAccountServerNodes(AccountName accountName)
        {
            using (var client = CreatePrilanixApi9Client())
            {
                // An account is expected to have at most one server entry. SingleOrDefault throws
                // if several come back.
                var accountNodes = client.GetService<IAdministrationPrilanixApi9>().GetServers(accountName, RequestedAccountRelation.Self)
                    .SingleOrDefault();
                // An unknown account falls back to the core account's server nodes.
                return accountNodes?.ServerNodes ?? CoreAccountServerNodes;
            }
        }

        /// <summary>
        /// Creates the storage unit provider.
        /// </summary>
        /// <returns></returns>
        private StorageUnitProvider CreateStorageUnitProvider()
        {
            var unifiedFileSystem = GetUnifiedFileSystem();
            var prilanixApi = CreatePrilanixApi9Client();
            // The allowed space is passed as a delegate, so the provider reads the current
            // configuration value on each call rather than a copy taken here.
            return new StorageUnitProvider(unifiedFileSystem, prilanixApi, GetAllowedSpace);
        }

        /// <summary>
        /// Gets the account allowed space.
        /// </summary>
        /// <returns></returns>
        private SizeValue? GetAllowedSpace() => AccountConfiguration.AllowedSpace;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose() { LightDispose.DisposeSurrogate(this); }

        /// <summary>
        /// Aborts a session.
        /// </summary>
        /// <param name="sessionId">ID of the session.</param>
        /// <returns>Whether the session existed</returns>
        public bool AbortSession(string sessionId) => TransferSessionsProvider.Abort(sessionId, BackupControllerState.UserInterrupted);

        /// <summary>
        /// Sets the branding preferences.
        /// </summary>
        /// <param name="accountName">Account name override.</param>
        /// <param name="branding">The branding.</param>
        public void SetBrandingPreferences(AccountName accountName,BrandingPreferences branding)
        {
            var context = new BrandingContext();
            using var client = CreatePrilanixApi9Client();
            context.FileSystem = client.TryGetFileSystem<IKeyringsPrilanixApi9>(null);
            context.Branding = new BrandingConfiguration(CreateTransferConfigurationProvider(accountName));
            EntryPath reportLogoPath = context.Branding.GetReportLogoPath(branding.ReportLogoExtension);
            // Any existing report logo in the brand directory is removed first, whatever its
            // extension, so a logo saved with a new extension does not leave the old file behind.
            if (context.FileSystem.Exists(context.Branding.BrandDirectory,EntryAccess.Read))
                context.FileSystem.GetChildren(context.Branding.BrandDirectory,EntryAccess.Read).Where(context.IsReportLogo).ForEach(context.TryDeleteEntry);
            // With no report logo supplied, the earlier deletion leaves the account without one.
            if(branding.ReportLogo != null)
                context.FileSystem.Write(reportLogoPath,branding.ReportLogo,EntryAccess.ReadWrite,null!);
            // The other branding settings are copied only after the logo files are updated.
            context.Branding.CopyFrom((IBranding) branding);
        }

        /// <summary>
        /// Checks whether an account can be loaded.
        /// </summary>
        /// <param name="accountName">Account name.</param>
        /// <param name="password">The password.</param>
        /// <returns>Compatibility result.</returns>
        public AccountCheckResult CheckAccount(AccountName accountName, InSecret<string> password)
        {
            try
            {
                using var client = CreatePrilanixApi9Client();
                using var fileSystem = client.TryOpenFileSystem<IKeyringsPrilanixApi9>(accountName);
                // The password is used only to load the keyrings; a null private keyring means the
                // password could not open it.
                var (_, privateKeyring) = KeyringsPair.Load(fileSystem, (AuthenticationKey)password.GetData(SessionCertificate).ToSecureString());
                return privateKeyring == null ? AccountCheckResult.AccountNotFoundOrWrongPassword : AccountCheckResult.OK;
            }
            catch (FileSystem9ConnectionException)
            {
                return AccountCheckResult.ConnectionError;
            }
        }

        /// <summary>
        /// Checks whether a file path on a back target can be downloaded.
        /// </summary>
        /// <param name="path">EntryPath of the file.</param>
        /// <returns>
        /// Whether the file can be downloaded.
        /// </returns>
        public bool CheckHost(EntryPath path)
        {
            try
            {
                // CheckConnection reports failure by throwing, so reaching the next line means the
                // path is reachable.
                GetUnifiedFileSystem().CheckConnection(path, ConnectionCheckType.Application);
                return true;
            }
            catch (IOException)
            {
            }

            return false;
        }

        /// <summary>
        /// Removes online storage space.
        /// </summary>
        /// <param name="accountName">Account name.</param>
        public void DeleteAllowedSpace(AccountName accountName)
        {
            // Setting the value to null removes the allowed space limit from this account's
            // configuration. GetAllowedSpace then returns null.
            new AccountConfiguration(CreateTransferConfigurationProvider(accountName)).AllowedSpace = null;
        }

        /// <summary>
        /// Gets the production public key.
        /// </summary>
        /// <param name="keyUri">The key URI.</param>
        /// <returns>Public key</returns>
        public byte[]? GetAccountData(string keyUri)
        {
            var hash = GetCoreAccountKeyHash(keyUri);
            // The public key is always looked up on the core account and its server nodes, never
            // on a user account.
            return GetSignaturePublicKey(CoreAccount, CoreAccountServerNodes, hash);
        }

        /// <summary>
        /// Gets the API version.
        /// </summary>
        /// <returns></returns>
        public string GetApiLevel() => ApiVersion.ToString();

        /// <summary>
        /// Gets the contact information.
        /// </summary>
        /// <returns></returns>
        public ContactInformation GetContactInformation()
        {
            // The visibility flags are inverted from the Hide settings, so contact and quota are
            // shown unless they are explicitly hidden.
            return new ContactInformation(!PresentationConfiguration.HideContact,
                BrandingConfiguration.GetSupportEmail(),
                BrandingConfiguration.SupportPhone,
                BrandingConfiguration.GetHelpLink("")?.ToString(),
                !PresentationConfiguration.HideQuota,
                BrandingConfiguration.ConsoleUrl.ToString());
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <param name="eventID">The event identifier.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="kind">The kind.</param>
        /// <param name="group">The group.</param>
        /// <param name="offset">The index.</param>
        /// <param name="count">The number.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="includeInformation">If true, includes information messages</param>
        /// <returns></returns>
        public ImmutableArray<Log9Entry> GetData(Log9EventID eventID, DateTimeOffset? start, DateTimeOffset? end,
            Log9Kind? kind, Log9Group group, int offset, int? count, AccountName accountName, bool includeInformation)
        {
            using var client = CreateAccountPrilanixApi9Client(accountName);
            // The result is copied once into a new array. AsImmutableArray wraps that array
            // without copying it again, which is fine because nothing else keeps a reference to
            // it.
            return ImmutableCollectionsMarshal.AsImmutableArray(client.AsService<IDataPrilanixApi9>()
                .GetPagedData(eventID, start, end, kind, group, offset, count, accountName, includeInformation).ToArray());
        }

        /// <summary>
        /// Determines whether the specified account is visible.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns>
        ///   <c>true</c> if the specified account is visible; otherwise, <c>false</c>.
        /// </returns>
        public bool GetDisplayV9Accounts(AccountName accountName) => PresentationConfiguration.ShowV9Accounts;

        /// <summary>
        /// Gets the top log.
        /// </summary>
        /// <param name="eventID">The log kind.</param>
        /// <param name="count">The number.</param>
        /// <param name="maxKind">The maximum kind.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="includeFilters">if set to <c>true</c> [include filters].</param>
        /// <param name="excludeFilters">if set to <c>true</c> [exclude filters].</param>
        /// <returns>
        /// Array of log entries.
        /// </returns>
        public ImmutableArray<Log9Entry> GetLatestData(Log9EventID eventID, int count, int? maxKind, AccountName accountName, bool includeFilters, bool excludeFilters)
        {
            using var client = CreateAccountPrilanixApi9Client(accountName);
            return client.AsService<IDataPrilanixApi9>()
                .GetLatestData(eventID, count, maxKind, accountName, includeFilters, excludeFilters);
        }

        /// <summary>
        /// Gets the API level.
        /// </summary>
        /// <returns></returns>
        public string GetLegacyApiLevel() => GetApiLevel();

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Array of children</returns>
        public virtual File GetLocalFile(EntryPath path,GetFileFlags flags, string uiCulture, string acceptedCultures)
        {
            var fileSystem = GetUnifiedFileSystem();
            return GetFile(path,flags,fileSystem);
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Array of children</returns>
        public virtual File[] GetLocalFileChildren(EntryPath path, GetFileFlags flags, string uiCulture, string acceptedCultures)
        {
            try
            {
                // Display information is skipped only when both Children and AccessOnly are set.
                // Any other flag combination also requests it.
                var entryAccess = flags.HasFlag(GetFileFlags.Children | GetFileFlags.AccessOnly) ? EntryAccess.Access : EntryAccess.Access | EntryAccess.DisplayInformation;
                var fileSystem = GetUnifiedFileSystem();
                var files = new List<File>();
                if (flags.HasAny(GetFileFlags.Children | GetFileFlags.ChildrenWithParent))
                    if (fileSystem.CanCreate(path))
                        return Array.Empty<File>();
                foreach (var childPath in fileSystem.GetChildren(path,entryAccess))
                {
                    // A child that fails to load is left out of the list, so one bad entry does
                    // not fail the whole listing.
                    try
                    {
                        files.Add(GetFile(childPath, flags, fileSystem));
                    }
                    catch (FileSystem9Exception)
                    {
                    }
                }
                return files.ToArray();
            }
            catch (FileSystem9SecurityException ex)
            {
                if (!flags.HasAny(GetFileFlags.ErrorsAsFile))
                    throw;
                return new[]
                {
                    new File
                    {
                        Type = FileType.AuthenticationError,
                        IsOnError = true,
                        ErrorMessage = ex.Message
                    }
                };
            }
            catch (FileSystem9Exception ex)
            {
                Log9.WriteError($"Error while loading children from {path} (length={path?.Length}): {ex}");

                return new[]
                {
                    new File
                    {
                        Type = FileType.Unknown,
                        IsOnError = true,
                        ErrorMessage = ex.Message
                    }
                };
            }
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="pixelsNumber">The pixels number.</param>
        /// <param name="acceptedCultures">The accepted cultures.</param>
        /// <returns>Thumbnail JSON representation</returns>
        public byte[]? GetLocalFileIcon(EntryPath path, out string? contentType, int pixelsNumber, string? acceptedCultures)
        {
            try
            {
                var unifiedFileSystem = GetUnifiedFileSystem();
                // The content type is set before the lookup, so it is present whenever bitmap data
                // is returned. If there is no display information, it stays "image/png" even
                // though the method returns null.
                contentType = "image/png";
                var displayInformationFileSystem = unifiedFileSystem.AsService<IDisplayInformationFileSystem9>();
                // A file system that does not expose display information yields null here rather
                // than an exception.
                var entryDisplayInformation = displayInformationFileSystem?.GetDisplayInformation(path, pixelsNumber, null, GetAcceptedCultures(acceptedCultures));
                return entryDisplayInformation?.BitmapData;
            }
            catch (NotSupportedException) { }
            catch (FileSystem9PathNotSupported) { }
            contentType = null;
            return null;
        }

        /// <summary>
        /// Gets the latest available product version.
        /// </summary>
        /// <returns></returns>
        public Version? GetOnlineClientVersion()
        {
            // The download is created for this assembly's version. The latest version is then read
            // from that download's own product channel.
            var download = Download.Create(ChannelProduct.Backup, NetworkConfiguration, BrandingConfiguration, null).ForVersion(GetType().Assembly);
            return download.ForChannel(download.ProductChannel).ProductVersion;
        }

        /// <summary>
        /// Gets the online storage connection status.
        /// </summary>
        /// <param name="storageName">Name of the storage.</param>
        /// <param name="forceRefresh">if set to <c>true</c>, refreshes the status.</param>
        /// <returns></returns>
        private PrilanixServerConnectionStatus GetStorageConnectionStatus(string storageName, bool forceRefresh)
            => StorageUnitProvider.GetOnlineStorageConnectionStatus(storageName, forceRefresh);
    }
}
