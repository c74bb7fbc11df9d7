/*
 * Declares batch file endpoints for one account that move many entries at once, using tar as the
 * packed format in both directions. Reads return a tar stream for a list of EntryPath values, and
 * writes accept one. No ApiEntitlement is declared, and doNotTrack is bound from a header as in
 * the single-file data endpoints.
 */
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.Server;

/// <summary>
/// Multiple file operation access
/// </summary>
[DynamicHandle]
[WebNamespace("/s9/{account}/keyrings-operations")]
public interface IKeyringsOperationsPrilanixApi9
{
    /// <summary>
    /// Reads through PUT on the same get-all path that GetFilesContent2 serves through POST. Both
    /// take the path list as the body.
    /// </summary>
    [Description("Gets multiple files content (as a tar) - Obsolete: use POST instead")]
    [WebInvoke(UriTemplate = "/s9/{account}/keyrings-operations/get-all", Method = "PUT")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.8")]
    Stream GetFilesContent(EntryPath[] entryPaths, [MessageParameter(Name = "account")] AccountName? account = null);

    [Description("Gets multiple files content (as a tar)")]
    [WebInvoke(UriTemplate = "/s9/{account}/keyrings-operations/get-all", Method = "POST")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    Stream GetFilesContent2(EntryPath[] entryPaths, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Accepts one tar stream as the body of a single PUT, the write counterpart of
    /// GetFilesContent2.
    /// </summary>
    [Description("Sets or overwrites multiple files at once")]
    [WebInvoke(UriTemplate = "/s9/{account}/keyrings-operations/put-all", Method = "PUT")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    void SetFilesContent(Stream tarStream, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Takes the path list as a POST body, like GetFilesContent2.
    /// </summary>
    [Description("Removes all given files")]
    [WebInvoke(UriTemplate = "/s9/{account}/keyrings-operations/delete-all", Method = "POST")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    void DeleteFiles(EntryPath[] entryPaths, [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false, [MessageParameter(Name = "account")] AccountName? account = null);
}
