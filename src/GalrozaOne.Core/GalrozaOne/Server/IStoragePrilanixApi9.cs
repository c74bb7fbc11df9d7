using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.IO.FS9;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Net.Http.Rest.Attributes;
using GalrozaOne.Server.Objects;
using System.IO;

namespace GalrozaOne.Server;

/// <summary>
/// Prilanix API V9
/// Storage<br/>
/// Provides functions that implement a file system for Prilanix<br/>
/// </summary>
/// <seealso cref="FS9.IFileSystem9" />
[DynamicHandle]
[WebNamespace("/s9/{account}/storage")]
public interface IStoragePrilanixApi9
{
    /// <summary>
    /// Gets root directory content
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="mainForkSize">Size of the main fork.</param>
    /// <param name="version">Version of the current element</param>
    /// <returns>
    /// Directory content
    /// </returns>
    [Description("Gets root directory content")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountStorage}")]
    Stream GetRootFileContent(
        [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
        [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
        [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets directory content
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="skip">Files to skip</param>
    /// <param name="take">Files to return, <c>null</c> to return all</param>
    /// <param name="nonce">Eternity indicator. Must be <c>null</c> to get first elements. Then follow the server advice and provide a GUID if eternity is supported.</param>
    /// <returns>
    /// Directory content
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Gets root directory content")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/" + "?skip={skip}&take={take}&nonce={nonce}")]
    FileInformation[] GetRootDirectoryContent([MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null,
        int? skip = null,
        int? take = null,
        string? nonce = null
        );

    /// <summary>
    /// Gets file content
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="mainForkSize">Size of the main fork.</param>
    /// <param name="version">Version of the current element</param>
    /// <returns>
    /// File content, or directory information if <paramref name="isDirectory" /> is <c>true</c>
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Gets file content")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}", Method = "HEAD")]
    Stream IsFileExisting(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
        [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
        [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets file content
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="mainForkSize">Size of the main fork.</param>
    /// <param name="version">Version of the current element</param>
    /// <returns>
    /// File content, or directory information if <paramref name="isDirectory" /> is <c>true</c>
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Gets file content")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}")]
    Stream GetFileContent(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
        [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize,
        [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets directory content
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
    /// <param name="skip">Files to skip</param>
    /// <param name="take">Files to return, <c>null</c> to return all</param>
    /// <param name="nonce">Eternity indicator. Must be <c>null</c> to get first elements. Then follow the server advice and provide a GUID if eternity is supported.</param>
    /// <returns>
    /// Directory content
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Gets directory content")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}/?skip={{skip}}&take={{take}}&nonce={{nonce}}")]
    FileInformation[] GetDirectoryContent(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null,
        int? skip = null,
        int? take = null,
        string? nonce = null
        );

    /// <summary>
    /// Sets a file, only if it was not already existing<br/>
    /// If <paramref name="lastWriteTime"/> is provided:<br/>
    /// Sets file content
    /// if creation fails
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <param name="content">Content</param>
    /// <param name="lastWriteTime">Last write date</param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Sets file content")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}", Method = "POST")]
    void PutFile(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        byte[] content,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null,
        [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null
        );

    /// <summary>
    /// Sets file content
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <param name="content">Content</param>
    /// <param name="lastWriteTime">Last write date</param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Sets file content")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}", Method = "PUT")]
    void PutOrReplaceFile(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        byte[] content,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null,
        [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null
        );

    /// <summary>
    /// Creates directory
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Creates directory")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}/", Method = "POST")]
    void PutDirectory(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Creates directory (if it does not exist)
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Creates directory (if it does not exist)")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}/", Method = "PUT")]
    void PutOrReplaceDirectory(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Deletes file
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Deletes file")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorage}/{{path}}", Method = "DELETE")]
    void Delete(
        [EntryPathParameter(Absolute = false)] EntryPath path,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Carries no route attribute, unlike every other member here, so it is not mapped to an HTTP
    /// endpoint.
    /// </summary>
    void ClearCaches();
}
