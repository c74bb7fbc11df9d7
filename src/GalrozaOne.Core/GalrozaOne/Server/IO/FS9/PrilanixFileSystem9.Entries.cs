using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Security.Principal;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Objects;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9
{
    /// <summary>
    /// FileSystem9 over HTTP
    /// </summary>
    /// <seealso cref="GalrozaOne.IO.FS9.FileSystem9{PrilanixEntry}" />
    public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9, IBatchFileSystem9
    {
        /// <summary>
        /// Resolves the path parts sent to the server
        /// </summary>
        private IEnumerable<string> ResolveEntryParts(EntryPath entryPath)
        {
            // scheme is s9
            if (entryPath.Length < 5 || entryPath[2] != ServerDefinitions.VersionS9)
                return entryPath.Parts.Skip(2);
            // features must be applicable
            var features = GetFeatures(entryPath);
            // From major version 9 the server takes the path parts as they are, so no namespace
            // reordering is needed.
            if (features.Version.Major >= 9)
                return entryPath.Parts.Skip(2);
            // s9/***/api/***
            var target = entryPath[4];
            var prefix = "s9/" + target;
            // If the server already knows the "s9/target" namespace, the parts are also sent
            // unchanged.
            if (features.HasNamespace(prefix))
                return entryPath.Parts.Skip(2);
            // s9/api/***/[target]/***
            var @namespace = entryPath[3];
            // Older servers expect target first, then namespace, then the rest. For example, the
            // parts x, y, s9, api, files, a, b become files, api, a, b.
            var parts = new List<string> { target, @namespace };
            parts.AddRange(entryPath.Parts.Skip(5));
            return parts;
        }

        /// <summary>
        /// Sends a request, typically for the current path
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="transactions">The transactions.</param>
        /// <param name="identity">The identity.</param>
        /// <param name="ignoreErrors">The ignore errors.</param>
        /// <returns></returns>
        private HttpResponse SendRequestWithRetry(HttpRequest request, IEnumerable<RequestPool> transactions, IIdentity identity, HttpStatusCode[] ignoreErrors)
        {
            // Transaction headers are added before the request is sent, so every retry carries the
            // same transaction context.
            AddTransactionHeaders(transactions, request);
            // set the on-behalf of if any
            var credential = credentials?.GetCredential(EntryPath.Absolute(null, Scheme));
            // The on-behalf-of header is set only when an application account calls for a
            // different, non-application identity. In every other case it is removed, so a reused
            // request never keeps a stale value.
            if (identity != null && credential != null && identity.Name != credential.Name && credential.AsAccountName()?.Type == GalrozaOne.Core.Objects.Security.AccountType.Application && identity.AsAccountName()?.Type != GalrozaOne.Core.Objects.Security.AccountType.Application)
                request.SetHeader("X-GalrozaOne-On-Behalf-Of", identity.Name);
            else
                request.RemoveHeader("X-GalrozaOne-On-Behalf-Of");
            // make sure the JSON format is accepted
            var accept = request.Accept.ToList();
            // The JSON type is added only when it is missing, so the header is not rewritten on
            // repeated sends of the same request.
            if (accept.All(a => a.MediaType != "application/json.newtonsoft"))
            {
                // Inserted at index 0 so the JSON type is listed first among the accepted types.
                accept.Insert(0, new ContentType("application/json.newtonsoft"));
                if (accept.Count == 1)
                    accept.Add(new ContentType("*/*"));
                request.SetHeader("Accept", string.Join(",", accept.Select(t => t.MediaType)));
            }

            // Counts retries after the first attempt. With the check below, that gives at most 5
            // sends in total: one initial send and four retries.
            var retry = 0;
            HttpResponse response;
            // loop for fails
            while (true)
            {
                response = GetOrCreateClient().SendRequest(request);
                // Only a 500 response triggers a retry. Any other status, success or error, leaves
                // the loop at once.
                if (response.StatusCode != HttpStatusCode.InternalServerError) break;
                // retry on 500
                if (retry++ >= 3) break;
                // Waits 10 seconds between attempts, so the worst case adds about 40 seconds
                // before the error surfaces.
                Fiber.Sleep(TimeSpan.FromSeconds(10));
                // The failed response is disposed only when another attempt follows.
                response.Dispose();
            }

            // Statuses listed in ignoreErrors do not throw. The caller then receives the response
            // and must check its status itself.
            ThrowIfError(() => EntryPath.FromUri(request.Uri), response, ignoreErrors);
            return response;
        }

        /// <summary>
        /// Creates an entry
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">What access to file/folder (the below list is indicative)</param>
        /// <param name="type">Data won't be written (only data) </param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="length">The length.</param>
        /// <param name="previousVersion">The previous version.</param>
        /// <returns></returns>
        public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource transactionSource = null, IdentitySource identitySource = null, ulong? length = null, EntryVersionInformation previousVersion = null)
        {
            // A missing version defaults to local time, not UTC.
            return OpenEntryStream(path, version ?? DateTime.Now, access, type, attributes, transactionSource, identitySource, length, previousVersion);
        }

        /// <summary>
        /// Creates an entry
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="forkId">The fork.</param>
        /// <param name="access">What access to file/folder (the below list is indicative)</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        private EntryStream CreateWriteStream(EntryPath path, EntryForkID forkId, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Overwrite access selects PUT; any other access selects POST.
            var request = new ClientRequest(path, "/", identitySource, access.HasAny(EntryAccess.Overwrite) ? "PUT" : "POST", null);
            ExecuteTransaction(request, transactionSource);
            // No data flows through this stream. It only carries the path, the current UTC time
            // and the fork.
            return new EntryStream(NoStream.Instance, path, Time.Now.DateTimeUtc, forkId);
        }

        /// <summary>
        /// Applies the write headers and executes the request
        /// </summary>
        /// <param name="entryStream">The entry stream.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        private void ApplyWriteHeaders(EntryStream entryStream, DateTime? version, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The method choice must match CreateWriteStream, so the same access gives the same
            // verb.
            var method = access.HasAny(EntryAccess.Overwrite) ? "PUT" : "POST";
            var request = new ClientRequest(entryStream.EntryPath, null, identitySource, method, entryStream);
            if (entryStream.MimeType != null)
                request.AddHeader("Content-Type", entryStream.MimeType);
            // With NoHistory access, the server is asked not to keep history for this write.
            if (access.HasAny(EntryAccess.NoHistory))
                request.AddHeader("X-GalrozaOne-Do-Not-Track", bool.TrueString);

            // The date is sent with 9 fractional digits, so sub-second precision is not lost.
            if (version.HasValue)
                request.AddHeader("X-GalrozaOne-LastWriteDate", version.Value.ToIsoString(9));
            ExecuteTransaction(request, transactionSource);
        }

        /// <summary>
        /// Opens the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">Access to file (write?)</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryStream = OpenReadCore(path, version, access, transactionSource, identitySource)
                              ?? throw new FileSystem9EntryNotFoundException("Not found", GetEntryPath(path), null);
            return entryStream;
        }

        /// <summary>
        /// Gets all the children of a path or all first level entries of a folder
        /// Will send HttpStatusCode.NotFound if the path does not exist
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = default, IdentitySource identitySource = default)
        {
            // Each name is joined to the requested path, so the results are full paths and not
            // bare names.
            return Enumerator(GetEntryPath(path), transactionSource, identitySource);
        }

        /// <summary>
        /// Gets what are the children as entries
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        private IEnumerable<PrilanixEntry> EnumerateEntries(EntryPath path, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The listing is fetched when enumeration starts, and one entry is built per file
            // information item.
            return Enumerator(path, transactionSource, identitySource);
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="path"></param>
        private ImmutableArray<FileInformation> ReadFileInformationList(HttpResponse response, EntryPath path)
        {
            // An empty body or a 204 response yields an empty list, not a parse error.
            if (response.StatusCode == HttpStatusCode.NoContent || response.ContentLength == 0)
                return ImmutableArray<FileInformation>.Empty;
            var contentType = response["Content-Type"];
            // special case those have values without properly doing it
            if (contentType.NoCaseEquals("text/plain"))
                using (var reader = new StreamReader(response.ContentStream))
                    return LiteralParameter.FromString<ImmutableArray<FileInformation>>(reader.ReadToEnd());
            // An unsupported type is logged and treated as an empty listing, so callers cannot
            // tell it apart from an empty folder.
            if (!GetMimeSerializer().CanHandle(contentType))
            {
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Information, $"Unsupported MIME type “{contentType}” for GetChildren on {path} (response headers={contentType})");
                return ImmutableArray<FileInformation>.Empty;
            }
            return GetMimeSerializer().Deserialize<ImmutableArray<FileInformation>>(response.ContentStream, contentType);
        }

        /// <summary>
        /// Debug assertion for extended header
        /// </summary>
        [Conditional("DEBUG")]
        private static void TraceDebugState()
        {
        }

        /// <summary>
        /// Returns whether the response is a directory
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private static bool IsDirectoryResponse(HttpResponse response)
        {
            // A listing content type marks a directory even when the Is-Directory header is
            // missing.
            if (response["X-GalrozaOne-Content-Type"] == "FileInformation[]")
                return true;
            // A missing or unparsable header counts as not a directory.
            return bool.TryParse(response["X-GalrozaOne-Is-Directory"], out var responseIsDirectory)
                   && responseIsDirectory;
        }

        /// <summary>
        /// Gets an entry from a <see cref="FileInformation" />.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="fileInformation">The file information.</param>
        private static PrilanixEntry CreateEntry(EntryPath path, FileInformation fileInformation)
        {
            EntryPath entryPath;
            entryPath = path / fileInformation.Name;
            // A missing last write time falls back to the current UTC time.
            var lastWriteDate = fileInformation.LastWriteTime ?? Time.Now.DateTimeUtc;
            return new PrilanixEntry(entryPath, lastWriteDate, fileInformation.IsDirectory, new EntrySize(fileInformation.Length, fileInformation.Length), fileInformation.InternalName);
        }

        /// <summary>
        /// Gets a Prilanix entry from the response <see cref="HttpResponse" />.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="response">The response.</param>
        private static PrilanixEntry CreateEntryFromResponse(EntryPath path, HttpResponse response)
        {
            var lastWriteTimeUtc = GetResponseDate(response);
            bool isDirectory;
            isDirectory = IsDirectoryResponse(response);
            long responseContentLength;
            // Stays null when X-GalrozaOne-Main-Size is missing or is not a valid integer.
            long? longLength = null;
            if (long.TryParse(response["X-GalrozaOne-Main-Size"], out responseContentLength))
                longLength = responseContentLength;
            EntrySize responseLength;
            // Directories carry no size at all. Files get the main size and the HTTP content
            // length.
            if (!isDirectory)
                responseLength = new EntrySize(null, longLength, response.ContentLength);
            else
                responseLength = new EntrySize(null, null, null);
            return new PrilanixEntry(path, lastWriteTimeUtc, isDirectory, responseLength);
        }

        /// <summary>
        /// Gets all versions
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = default, IdentitySource identitySource = default)
        {
            // A missing entry reports null; an existing one its current version.
            return GetVersionsCore(path, access, transactionSource, identitySource);
        }

        /// <summary>
        /// Gets the forks.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">Access to file (write?)</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryPath = GetEntryPath(path);

            var entry = TryLoadEntry(entryPath, transactionSource, identitySource, HttpStatusCode.NotFound, HttpStatusCode.BadRequest, HttpStatusCode.Locked);
            if (entry == null)
                yield break;
            // There is only ever one fork: the main data.
            yield return new EntryForkInformation(EntryForkID.MainData, (ulong?)(entry.Size.MainDataForkLength ?? entry.Size.PhysicalLength), entry.Size.MainDataForkLength == null);
        }

        /// <summary>
        /// Deletes the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">Access to file (write?)</param>
        /// <param name="recurse">if set to <c>true</c> delete everything under the folder</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <returns></returns>
        public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // the server deletes no folder recursively: children are deleted one by one first
            DeleteCore(path, version, access, recurse, transactionSource, identitySource);
        }

        /// <summary>
        /// Tries the parse path.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns></returns>
        protected override EntryPath TryParsePath(string literal)
        {
            // Paths are always parsed as remote (URIs), never local.
            return ParseEntryPath(literal);
        }

        /// <summary>
        /// Tries to load the entry using the GET with metadata
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="transactionSource">The transaction.</param>
        /// <param name="identitySource">The identity.</param>
        /// <param name="ignoreErrors">The ignore errors.</param>
        /// <returns></returns>
        protected PrilanixEntry TryLoadEntry(EntryPath path, TransactionSource transactionSource, IdentitySource identitySource, params HttpStatusCode[] ignoreErrors)
        {
            // Requests metadata only (HEAD), so the entry body is not downloaded.
            return TryLoadEntryCore(path, transactionSource, identitySource, ignoreErrors);
        }
    }
}
