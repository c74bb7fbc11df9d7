using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server.Objects;
using GalrozaOne.MrAdvice.Annotation;
using System.ComponentModel;
using System.Collections.Immutable;
using System.IO;
using GalrozaOne.Net.Http.Rest.Attributes;

namespace GalrozaOne.Server;

/// <summary>
/// The namespace is the storage-operations route, separate from the single-entry storage routes, so
/// batch operations never collide with a {path} segment.
/// </summary>
[DynamicHandle]
[WebNamespace($"{PrilanixObjects.S9AccountStorageOperations}")]
public interface IStorageOperationsPrilanixApi9
{
    /// <summary>
    /// Sets file content
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <exception cref="ArgumentNullException">
    /// path
    /// or
    /// account
    /// </exception>
    [Description("Sets file content")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/move?from={{sourcePath}}&to={{targetPath}}", Method = "POST")]
    void Move([EntryPathParameter(Absolute = false)] EntryPath sourcePath,
        [EntryPathParameter(Absolute = false)] EntryPath targetPath,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets multiple files at once
    /// </summary>
    /// <param name="account">The account.</param>
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/get-all", Method = "PUT")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.3")]
    Stream GetFilesContent(EntryPath[] entryPaths,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets multiple files content at once
    /// </summary>
    [Description("Gets multiple files content (as a tar)")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/get-all", Method = "POST")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    Stream GetFilesContent2(EntryPath[] entryPaths,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );
    
    /// <summary>
    /// Sets multiple files at once, replaces existing ones if they already exist 
    /// </summary>
    /// <param name="tarStream">The stream of files with their content in tar format</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <param name="account">The account.</param>
    [Description("Sets or overwrites multiple files at once")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/put-all", Method = "PUT")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    void SetFilesContent(
        Stream tarStream,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Deletes multiple files at once.<br/>
    /// </summary>
    /// <param name="entryPaths">The paths to delete.</param>
    /// <param name="doNotTrack">Use <c>http:X-GalrozaOne-Do-Not-Track</c></param>
    /// <param name="account">The account.</param>
    [Description("Removes all given files")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/delete-all", Method = "POST")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "9.10")]
    void DeleteFiles(
        EntryPath[] entryPaths,
        [MessageParameter(Name = "http:X-GalrozaOne-Do-Not-Track")] bool doNotTrack = false,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null
        );

    /// <summary>
    /// Gets multiple directories content at once
    /// This method retrieves information about a specified set of directories, including their files and, if <paramref name="recursionDepth"/> is given, their descendents. 
    /// There is only one level of recursion <c>1</c>
    /// The resulting list can be very big with this recursion, specify <paramref name="maximumSize"/> to limit the number of file system entries to return. <br/> 
    /// </summary>
    /// <param name="entryPaths">An array of <c>EntryPath</c> objects specifying the directories whose contents are to be retrieved.</param>
    /// <param name="continueToken">An optional token used in pagination to indicate where to resume fetching the next set of data. Retrieve the value of this token in the response header <c>X-GalrozaOne-ContinuationToken</c></param>
    /// <param name="recursionDepth">The number of directory levels beneath the given directory(s) to return.</param> 
    /// <param name="maximumSize">The maximum number of DirectoryFileInformation entries to return in a single call.</param>
    [Description("Gest multiple directories content at once")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountStorageOperations}/get-all/?recursion-depth={{recursionDepth}}&maximum-size={{maximumSize}}", Method = "QUERY")]
    [PreferredMimeType("text/plain")]
    [ApiLevel(MinimumVersion = "2026.9.4.1")]
    ImmutableArray<DirectoryFileInformation> GetDirectoriesChildren(EntryPath[] entryPaths, 
        [MessageParameter(Name = "http:X-GalrozaOne-ContinuationToken")] ref string? continueToken,
        [MessageParameter(Name = "http:X-GalrozaOne-MoreData")] out bool? hasMoreData,
        int recursionDepth = 1, int maximumSize = 100000,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? account = null);

}
