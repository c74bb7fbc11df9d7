using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using GalrozaOne.Annotations;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Net.Http.Rest.Attributes;
using GalrozaOne.Security.Secret;
using ContactInformation = GalrozaOne.Backup.Api.Objects.ContactInformation;
using File = GalrozaOne.Backup.Api.Data.File;

namespace GalrozaOne.Backup.Api {
    /// <summary>
    /// CoreApi for Agent version 8
    /// </summary>
    /// <seealso cref="IAgentCoreVersionApi9" />
    public interface ICoreApi9 : IAgentCoreVersionApi9 {
        /// <summary>
        /// Gets session certificate
        /// </summary>
        [WebGet(UriTemplate = "/c9/information/session/certificate")]
        [WebAuthentication(RequiresAuthentication = false)]
        string GetSessionCertificate();

        /// <summary>
        /// Checks account and password
        /// </summary>
        [Description("Checks account and password")]
        [WebGet(UriTemplate = "/c9/account/check/{accountName}?password={secretPassword}")]
        AccountCheckResult CheckAccount(AccountName accountName, InSecret<string> secretPassword);

        /// <summary>
        /// Gets a file version with all metadata about the file.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="getFileFlags">Flags about file request.</param>
        /// <param name="editSet">The selection set.</param>
        /// <param name="acceptedLanguages">Optional accepted languages</param>
        [WebGet(UriTemplate = "/c9/file/local/{path}/information?get-file-flags={getFileFlags}&edit-set={editSet}")]
        File GetLocalFile(EntryPath path, GetFileFlags getFileFlags = GetFileFlags.Versions, string editSet = null,
            [MessageParameter(Name = "http:Accept-Language")]
            string acceptedLanguages = null);

        /// <summary>
        /// Gets local file children.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="getFileFlags">The get file flags.</param>
        /// <param name="editSet">The edit set.</param>
        /// <param name="acceptedLanguages">Optional accepted languages</param>
        [WebGet(UriTemplate = "/c9/file/local/{path}/children?get-file-flags={getFileFlags}&edit-set={editSet}")]
        File[] GetLocalFileChildren(EntryPath path, GetFileFlags getFileFlags = GetFileFlags.Versions,
            string editSet = null, [MessageParameter(Name = "http:Accept-Language")]
            string acceptedLanguages = null);

        /// <summary>
        /// Gets the local file icon, if supported.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="contentType">Returned content type.</param>
        /// <param name="iconSize">Icon size, in pixels (always square)</param>
        /// <param name="acceptedLanguages">Optional accepted languages</param>
        [WebGet(UriTemplate = "/c9/file/local/{path}/icon?icon-size={iconSize}")]
        [WebAuthentication(AllowSession = true)]
        byte[]? GetLocalFileIcon(EntryPath path, [MessageParameter(Name = "http:content-type")] out string? contentType, int iconSize = 16,
            [MessageParameter(Name = "http:Accept-Language")]
            string? acceptedLanguages = null);

        /// <summary>
        /// Gets a file version with all metadata about the file.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="getFileFlags">Flags about file request.</param>
        /// <param name="storagePath">The optional storage path.</param>
        [WebGet(UriTemplate = "/c9/file/storage/{path}/information?get-file-flags={getFileFlags}&storage-path={storagePath}")]
        File GetStorageFile([EntryPathParameter(Absolute = true)] EntryPath path, GetFileFlags getFileFlags = GetFileFlags.Versions, EntryPath storagePath = null);

        /// <summary>
        /// Gets the file versions.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="storagePath">The optional storage path.</param>
        [WebGet(UriTemplate = "/c9/file/storage/{path}/versions?storage-path={storagePath}")]
        EntryVersionInformation[] GetStorageFileVersions([EntryPathParameter(Absolute = true)] EntryPath path, EntryPath storagePath = null);

        /// <summary>
        /// Gets a file version with all metadata about the file.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="getFileFlags">Flags about file request.</param>
        /// <param name="storagePath">The optional storage path.</param>
        [WebGet(UriTemplate = "/c9/file/storage/{path}/children?get-file-flags={getFileFlags}&storage-path={storagePath}")]
        File[] GetStorageFileChildren([EntryPathParameter(Absolute = true)] EntryPath path, GetFileFlags getFileFlags = GetFileFlags.Versions, EntryPath storagePath = null);

        /// <summary>
        /// Gets a file version content.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="version">The file version</param>
        /// <param name="contentLength">Returned content length (if set from the remote API)</param>
        /// <param name="contentDisposition">Returned content disposition (if set from the remote API)</param>
        /// <param name="connection">Returned connection (if set from the remote API)</param>
        /// <param name="storagePath">The optional storage path.</param>
        /// <returns>File content stream</returns>
        [WebGet(UriTemplate = "/c9/file/storage/{path}/content?version={version}&storage-path={storagePath}")]
        Stream GetStorageFileVersion([EntryPathParameter(Absolute = true)] EntryPath path, System.DateTime version,
            [MessageParameter(Name = "http:Content-Length")] out long? contentLength,
            [MessageParameter(Name = "http:Content-Disposition")] out string? contentDisposition,
            [MessageParameter(Name = "http:Connection")] out string? connection,
            EntryPath storagePath = null);

        /// <summary>
        /// as storage unit with possibility to restore deleted files from its date/time.
        /// on local machine
        /// </summary>
        /// <returns>All restorable storage units for deleted files</returns>
        [WebGet(UriTemplate = "/c9/storage/restore")]
        StorageUnit[] GetRestoreStorageUnits();


        /// <summary>
        /// Starts a restore process.
        /// </summary>
        /// <param name="selection">Selection</param>
        /// <param name="version">Source version (only for last restore)</param>
        /// <param name="targetLocation">Target location</param>
        /// <param name="sourceLocation">Source location (on server)</param>
        /// <param name="minimumVersion">UNDOCUMENTED</param>
        /// <param name="restoreDeleted">Indicates that the file should be restored even if marked deleted (undeletion-restore)</param>
        /// <returns>The session ID</returns>
        [WebInvoke(UriTemplate = "/c9/session/restore?location={targetLocation}&version={version}&sourceLocation={sourceLocation}&minimumVersion={minimumVersion}&restoreDeleted={restoreDeleted}", Method = "POST")]
        string StartRestore(Selection selection, System.DateTime? version = null, EntryPath targetLocation = null, EntryPath sourceLocation = null, System.DateTime? minimumVersion = null, bool restoreDeleted = false);

        /// <summary>
        /// Gets account data.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Buffer, may be null</returns>
        [Description("Gets account data")]
        [WebGet(UriTemplate = "/c9/account/data/{fileName}")]
        byte[]? GetAccountData(string fileName);

        /// <summary>
        /// Sets account data.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="accountData">Account data buffer.</param>
        [Description("Saves account data")]
        [WebInvoke(UriTemplate = "/c9/account/data/{fileName}", Method = "PUT")]
        void SetAccountData(string fileName, byte[] accountData);

        /// <summary>
        /// Gets the version of client available for download if any.
        /// </summary>
        [Description("Gets online available client version")]
        [WebGet(UriTemplate = "/c9/information/online/version")]
        System.Version? GetOnlineClientVersion();

        /// <summary>
        /// Gets the contact information for this agent.
        /// </summary>
        [WebInvoke(UriTemplate = "/c9/information/contact")]
        [WebAuthentication(RequiresAuthentication = false)]
        [WebCache(DurationH = 1)]
        ContactInformation GetContactInformation();

        /// <summary>
        /// Returns account allowed space, or null if not set
        /// </summary>
        /// <param name="relation">The relation.</param>
        /// <param name="account">The account.</param>
        [WebGet(UriTemplate = "/c9/strategy/{account}/allowed-space?relation={relation}")]
        AllowedSpace[] GetAllowedSpace(
            RequestedAccountRelation relation = RequestedAccountRelation.Self, AccountName account = null);

        /// <summary>
        /// Sets the allowed space (aka a quota, in Bytes).
        /// </summary>
        /// <param name="account">The account (same as here)</param>
        /// <param name="allowedSpace">The space, in Bytes.</param>
        [WebInvoke(UriTemplate = "/c9/strategy/{account}/allowed-space", Method = "PUT")]
        void SetAllowedSpace(AccountName account, long allowedSpace);

        /// <summary>
        /// Deletes the allowed space.
        /// </summary>
        /// <param name="account">The account (the same as here).</param>
        [WebInvoke(UriTemplate = "/c9/strategy/{account}/allowed-space", Method = "DELETE")]
        void DeleteAllowedSpace(AccountName account);

        /// <summary>
        /// Should accounts be displayed in V9 format?
        /// </summary>
        /// <param name="account">The account</param>
        [WebGet(UriTemplate = "/c9/configuration/display-v9/{account}")]
        [Description("Indicates if the account should be displayed as V9 format (the answer is usually YES)")]
        bool GetDisplayV9Accounts(AccountName account);

        /// <summary>
        /// Gets session information.
        /// </summary>
        /// <returns>Session informations.</returns>
        [Description("Get informations about current sessions (backup/restore)")]
        [WebGet(UriTemplate = "/c9/session")]
        ImmutableArray<TransferSessionInformation> GetSessionInformations();

        /// <summary>
        /// Terminates the specified session (as for console interrupt).
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        /// <returns><c>true</c> if the session exists and was stopped</returns>
        [Description("Aborts the given session (backup or restore)")]
        [WebInvoke(UriTemplate = "/c9/session/{sessionID}", Method = "DELETE")]
        [return: Description("true if the session exists and was stopped")]
        bool AbortSession(string sessionID);

        /// <summary>
        /// Checks if virtual path exists on a given host.
        /// </summary>
        [Description("Checks if host exists")]
        [WebGet(UriTemplate = "/c9/host/{server}")]
        bool CheckHost(EntryPath server);

        /// <summary>
        /// Gets log data.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="minimumTime">The minimum time.</param>
        /// <param name="maximumTime">The maximum time.</param>
        ///  <param name="kind">The kind of log message.</param>
        /// <param name="group">The group.</param>
        /// <param name="skip">The number of lines to skip.</param>
        /// <param name="limit">Limit (maximum number of returned lines).</param>
        /// <param name="includeDescendants">True if logs for descendants should be returned</param>
        /// <returns>Log lines. Due to filtering, a lower amount of lines that requested may be returned. It can even be 0.
        /// When the collection is empty, this method returns null</returns>
        [Description("Gets data from favorite server")]
        [WebGet(UriTemplate = "/c9/data/{account}?minimumTime={minimumTime}&maximumTime={maximumTime}&eventID={eventID}&group={group}&kind={kind}&skip={skip}&limit={limit}&includeDescendants={includeDescendants}")]
        [PreferredMimeType("text/plain")]
        [return: Description("Due to filtering, a lower amount of lines that requested may be returned. It can even be 0. When the collection is empty, this method returns null")]
        ImmutableArray<Log9Entry> GetData(
            Log9EventID eventID,
            System.DateTimeOffset? minimumTime = null, System.DateTimeOffset? maximumTime = null, Log9Kind? kind = null,
            Log9Group group = null, int skip = 0, int? limit = null, AccountName account = null,
            bool includeDescendants = false);

        /// <summary>
        /// Gets the latest log data.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="skip">The number of lines to skip.</param>
        /// <param name="limit">Limit (maximum number of returned lines).</param>
        /// <param name="account">The account (a time range is added depending on whether user is admin or not)</param>
        /// <param name="includeDescendants">True if logs for descendants should be returned</param>
        /// <param name="includeFullInformation">If true, full log details are also included. Default is no.</param>
        [Description("Gets latest data records")]
        [WebGet(UriTemplate = "/c9/data/latest?eventID={eventID}&skip={skip}&limit={limit}&includeDescendants={includeDescendants}&includeFullInformation={includeFullInformation}")]
        [PreferredMimeType("text/plain")]
        ImmutableArray<Log9Entry> GetLatestData(Log9EventID eventID = default, int skip = 0, int? limit = null,
            [MessageParameter(Name="account")] AccountName? account = null, bool includeDescendants = false, bool includeFullInformation = false);

        /// <summary>
        /// Gets the branding preferences.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="brandingConfiguration">The branding configuration.
        /// Should never be null in production, but will be null for unit tests due to lack of DI.
        /// All DI tests specify a redirection for tests, so it should be "OK" and testable.</param>
        /// <returns>Branding preferences merged from account and parent strategy if account specified</returns>
        [Description("Get branding configuration")]
        [WebGet(UriTemplate = "/c9/strategy/{account}/branding")]
        BrandingPreferences GetBrandingPreferences(
            AccountName? account = null, BrandingConfiguration? brandingConfiguration = null);

        /// <summary>
        /// Sets the branding preferences.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="brandingPreferences">The branding preferences.</param>
        [Description("Set branding configuration")]
        [WebInvoke(UriTemplate = "/c9/strategy/{account}/branding", Method = "PUT")]
        void SetBrandingPreferences(AccountName account, BrandingPreferences brandingPreferences);

        /// <summary>
        /// Gets the authentication keys targets
        /// </summary>
        [Description("Gets the authentication keys targets")]
        [WebGet(UriTemplate = "/c9/account/key-share")]
        IReadOnlyList<AccountName> GetAuthKeyShares();

        /// <summary>
        /// Sets the sharing key.
        /// </summary>
        /// <param name="targets">The targets.</param>
        [Description("Shares authentication key with given accounts")]
        [WebInvoke(UriTemplate = "/c9/account/key-share", Method = "PUT")]
        void SetAuthKeyShares(IReadOnlyList<AccountName> targets);
    }
}
