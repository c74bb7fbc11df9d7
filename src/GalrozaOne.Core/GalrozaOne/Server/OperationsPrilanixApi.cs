using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System.IO.Compression;
using System.CodeDom;
using GalrozaOne.Core.Objects;

namespace GalrozaOne.Server;

#nullable disable
/// <summary>
/// Exceptions thrown by these operations pass through the HTTP file system 9 exception wrapper.
/// </summary>
[HttpFileSystem9ExceptionWrapper]
public abstract class OperationsPrilanixApi
{
    /// <summary>
    /// Get the namespace to be used by client
    /// </summary>
    public abstract string Namespace { get; }

    /// <summary>
    /// Get files content as TAR
    /// </summary>
    /// <param name="entryPaths">Source paths given as file system entries</param>
    /// <param name="account">Account on behalf of which operation is done</param>
    /// <returns>Stream</returns>
    public abstract Stream GetFilesContent(EntryPath[] entryPaths, AccountName account);

    /// <summary>
    /// Invoke Get Files Content 2
    /// </summary>
    /// <param name="entryPaths">Source paths given as file system entries</param>
    /// <param name="account">Account on behalf of which operation is done</param>
    /// <returns>Stream</returns>
    public abstract Stream GetFilesContent2(EntryPath[] entryPaths, AccountName account);

    /// <summary>
    /// Set files content
    /// </summary>
    /// <param name="tarStream">TAR stream</param>
    /// <param name="doNotTrack">Do not track</param>
    /// <param name="account">Account on behalf of which operation is done</param>
    public abstract void SetFilesContent(Stream tarStream, bool doNotTrack, AccountName account);

    /// <summary>
    /// Delete files
    /// </summary>
    /// <param name="entryPaths">Source paths given as file system entries</param>
    /// <param name="doNotTrack">Do not track</param>
    /// <param name="account">Account on behalf of which operation is done</param>
    public abstract void DeleteFiles(EntryPath[] entryPaths, bool doNotTrack, AccountName account);

    // construction

    /// <summary>Create an account API wrapper from an account API</summary>
    /// <param name="api">Account API</param>
    /// <returns>Account API wrapper</returns>
    [ExecutionPoint]
    public static OperationsPrilanixApi Create(IKeyringsOperationsPrilanixApi9 api)
        => api != null ? new KeyringsOperations(api) : null;

    /// <summary>Create an account API wrapper from an account API</summary>
    /// <param name="api">Account API</param>
    /// <returns>Account API wrapper</returns>
    [ExecutionPoint]
    public static OperationsPrilanixApi Create(IStorageOperationsPrilanixApi9 api)
        => api != null ? new StorageOperations(api) : null;
}
