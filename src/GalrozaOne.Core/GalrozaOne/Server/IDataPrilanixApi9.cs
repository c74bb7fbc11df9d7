/*
 * Declares the per-account data endpoints: writing and querying Log9Entry records, and reading,
 * writing and deleting files addressed by a relative EntryPath. Several results and options travel
 * as HTTP headers rather than in the body, through MessageParameter names with the http: prefix.
 * Examples are the paging flag of GetData and the directory, size and last-modified values of
 * GetFileContent. The log methods set AuthorizeOtherDomain alongside ancestor authorization. The
 * file methods differ: PutOrReplaceFile also authorizes descendants, while PutFile, GetFileContent
 * and Delete carry no WebAuthentication attribute.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Http.Rest.Attributes;

namespace GalrozaOne.Server;

[DynamicHandle]
[WebNamespace("/s9/{account}/data")]
[ApiEntitlement("Data")]
public interface IDataPrilanixApi9
{
    /// <summary>
    /// The entries are the POST body, being the only parameter absent from the template. The
    /// endpoint is hidden from documentation.
    /// </summary>
    [WebAuthentication(AuthorizeOtherDomain = true, AuthorizeAccountAncestors = true)]
    [WebInvoke(UriTemplate = "/s9/{account}/data", Method = "POST")]
    [Description("Writes data")]
    [PreferredMimeType("text/plain")]
    [HideFromDocumentation]
    void WriteData(IReadOnlyCollection<Log9Entry> log9Entries, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// moreData comes back in the X-GalrozaOne-MoreData header and tells the caller whether to page
    /// further with skip and limit.
    /// </summary>
    [PreferredMimeType("text/plain")]
    [Description("Gets historical data")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeOtherDomain = true)]
    [WebGet(UriTemplate = "/s9/{account}/data?minimumTime={minimumTime}&maximumTime={maximumTime}&eventID={eventID}&group={group}&kind={kind}&skip={skip}&limit={limit}&includeDescendants={includeDescendants}")]
    [return: Description("Due to filtering, a lower amount of lines that requested may be returned. It can even be 0. When the collection is empty, this method returns null")]
    ImmutableArray<Log9Entry> GetData(Log9EventID eventID, [MessageParameter(Name = "http:X-GalrozaOne-MoreData")] out bool? moreData, DateTimeOffset? minimumTime = null, DateTimeOffset? maximumTime = null, Log9Kind? kind = null, Log9Group? group = null, int skip = 0, int? limit = null, [MessageParameter(Name = "account")] AccountName? account = null, bool includeDescendants = false);

    /// <summary>
    /// Unlike GetData, eventID is optional here, and there is no time window and no moreData
    /// output. includeFullInformation defaults to false.
    /// </summary>
    [Description("Gets latest data records")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeOtherDomain = true)]
    [WebGet(UriTemplate = "/s9/{account}/data/latest?eventID={eventID}&skip={skip}&limit={limit}&includeDescendants={includeDescendants}&includeFullInformation={includeFullInformation}")]
    [PreferredMimeType("text/plain")]
    ImmutableArray<Log9Entry> GetLatestData(Log9EventID? eventID = null, int skip = 0, int? limit = null, [MessageParameter(Name = "account")] AccountName? account = null, bool includeDescendants = false, bool includeFullInformation = false);

    /// <summary>
    /// path is relative (Absolute = false). The three out values are returned as headers, so a
    /// caller learns whether the entry is a directory, its main fork size and its Last-Modified
    /// time without parsing the stream.
    /// </summary>
    [Description("Gets file content")]
    [WebGet(UriTemplate = "/s9/{account}/data/{path}")]
    Stream GetFileContent([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Is-Directory")] out bool? isDirectory, [MessageParameter(Name = "http:X-GalrozaOne-Main-Size")] out long? mainForkSize, [MessageParameter(Name = "http:Last-Modified")] out DateTimeOffset? version, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Takes no arguments, and its route has no account segment.
    /// </summary>
    [Description("Gets known events")]
    [WebGet(UriTemplate = "/s9/knownEvents")]
    Log9Event[] GetKnownEvents();

    /// <summary>
    /// The POST variant, hidden from documentation and with no WebAuthentication attribute.
    /// doNotTrack and lastWriteTime are bound from headers.
    /// </summary>
    [Description("Sets file content")]
    [WebInvoke(UriTemplate = "/s9/{account}/data/{path}", Method = "POST")]
    [HideFromDocumentation]
    void PutFile([EntryPathParameter(Absolute = false)] EntryPath path, byte[] content, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName? account = null, [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null);

    /// <summary>
    /// The PUT variant of PutFile with the same parameters, adding both ancestor and descendant
    /// authorization.
    /// </summary>
    [Description("Sets file content")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [WebInvoke(UriTemplate = "/s9/{account}/data/{path}", Method = "PUT")]
    void PutOrReplaceFile([EntryPathParameter(Absolute = false)] EntryPath path, byte[] content, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName? account = null, [MessageParameter(Name = "http:X-GalrozaOne-LastWriteDate")] DateTime? lastWriteTime = null);

    /// <summary>
    /// doNotTrack is bound from a header and defaults to false.
    /// </summary>
    [Description("Deletes file")]
    [WebInvoke(UriTemplate = "/s9/{account}/data/{path}", Method = "DELETE")]
    void Delete([EntryPathParameter(Absolute = false)] EntryPath path, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName? account = null);
}
