using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Http.Rest.Attributes;
using GalrozaOne.Server.Objects;
using System;
using System.ComponentModel;
using System.IO;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Key rings local storage
    /// </summary>
    [WebNamespace("/s9/{account}/keyrings")]
    [DynamicHandle]
    public interface IKeyringsPrilanixApi9
    {
        /// <summary>
        /// Gets root directory content.
        /// </summary>
        /// <param name="isDirectory">Sets to true if this is a directory, otherwise false</param>
        /// <param name="mainForkSize">Sets the length of file content, in bytes, if not a directory</param>
        /// <param name="version">Sets the last modification time (version) of the file</param>
        /// <param name="account">The account.</param>
        [Description("Gets root directory content")]
        [WebGet(UriTemplate = "/s9/{account}/keyrings")]
        [WebAuthentication(AuthorizeAccountDescendants = true, AuthorizeAccountAncestors = true)]
        Stream GetRootFileContent([MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
            [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
            [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
            [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets root directory content
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="skip">Number of entries to skip (deprecated).</param>
        /// <param name="take">Number of entries to take (deprecated).</param>
        /// <param name="nonce">A unique nonce that should be put for client cache coherency.</param>
        [Description("Gets root directory content")]
        [WebGet(UriTemplate = "/s9/{account}/keyrings/?skip={skip}&take={take}&nonce={nonce}")]
        [WebAuthentication(AuthorizeAccountDescendants = true, AuthorizeAccountAncestors = true)]
        FileInformation[] GetRootDirectoryContent([MessageParameter(Name = "account")] AccountName account = null, int? skip = null, int? take = null, string nonce = null);

        /// <summary>
        /// Gets file content.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isDirectory">Sets to true if this is a directory, otherwise false</param>
        /// <param name="mainForkSize">Sets the length of file content, in bytes, if not a directory</param>
        /// <param name="version">Sets the last modification time (version) of the file</param>
        /// <param name="account">The account.</param>
        [Description("Gets file content")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}", Method = "HEAD")]
        [WebAuthentication(RequiresAuthentication = false, AuthorizeAccountDescendants = true, AuthorizeAccountAncestors = true)]
        Stream IsFileExisting([EntryPathParameter(Absolute = false)] EntryPath path,
            [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
            [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
            [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
            [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets file content.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isDirectory">Sets to true if this is a directory, otherwise false</param>
        /// <param name="mainForkSize">Sets the length of file content, in bytes, if not a directory</param>
        /// <param name="version">Sets the last modification time (version) of the file</param>
        /// <param name="account">The account.</param>
        [Description("Gets file content")]
        [WebGet(UriTemplate = "/s9/{account}/keyrings/{path}")]
        [WebAuthentication(RequiresAuthentication = false, AuthorizeAccountDescendants = true, AuthorizeAccountAncestors = true)]
        Stream GetFileContent([EntryPathParameter(Absolute = false)] EntryPath path,
            [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
            [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
            [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
            [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets directory content
        /// </summary>
        /// <param name="path">Directory path, must be a directory.</param>
        /// <param name="isDirectory">If this is the root directory return true, otherwise false</param>
        /// <param name="account">The account.</param>
        /// <param name="skip">Number of entries to skip (deprecated).</param>
        /// <param name="take">Number of entries to take (deprecated).</param>
        /// <param name="nonce">A unique nonce that should be put for client cache coherency.</param>
        [Description("Gets directory content")]
        [WebGet(UriTemplate = "/s9/{account}/keyrings/{path}/?skip={skip}&take={take}&nonce={nonce}")]
        [WebAuthentication(AuthorizeAccountDescendants = true, AuthorizeAccountAncestors = true)]
        FileInformation[] GetDirectoryContent([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory, [MessageParameter(Name = "account")] AccountName account = null, int? skip = null, int? take = null, string nonce = null);

        /// <summary>
        /// Sets file content.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="content">The content.</param>
        /// <param name="doNotTrack">True to prevent the file from being tracked by this server.</param>
        /// <param name="account">The account.</param>
        /// <param name="lastWriteTime">The last write time.</param>
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [Description("Sets file content")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}", Method = "POST")]
        void PutFile([EntryPathParameter(Absolute = false)] EntryPath path, byte[] content, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName account = null, [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null);

        /// <summary>
        /// Sets file content.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="content">The content.</param>
        /// <param name="doNotTrack">True to prevent the file from being tracked by this server.</param>
        /// <param name="account">The account.</param>
        /// <param name="lastWriteTime">The last write time.</param>
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [Description("Sets file content")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}", Method = "PUT")]
        void PutOrReplaceFile([EntryPathParameter(Absolute = false)] EntryPath path, byte[] content, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName account = null, [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null);

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="path">Directory path, must be a directory.</param>
        /// <param name="doNotTrack">True to prevent the file from being tracked by this server.</param>
        /// <param name="account">The account.</param>
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [Description("Creates a directory")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}/", Method = "POST")]
        void PutDirectory([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="doNotTrack">True to prevent the file from being tracked by this server.</param>
        /// <param name="account">The account.</param>
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [Description("Creates a directory")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}/", Method = "PUT")]
        void PutOrReplaceDirectory([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Deletes the specified path.
        /// </summary>
        /// <param name="path">Directory path, must be a directory.</param>
        /// <param name="doNotTrack">True to prevent the file from being tracked by this server.</param>
        /// <param name="account">The account.</param>
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [Description("Deletes file")]
        [WebInvoke(UriTemplate = "/s9/{account}/keyrings/{path}", Method = "DELETE")]
        void Delete([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Clear REST internal caches
        /// </summary>
        void ClearCaches();
    }
}
