using System;
using System.IO;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO;
using GalrozaOne.Net.Http;

namespace GalrozaOne.Backup.Api
{
    public static class CoreApi9Extensions
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly IMimeTypeProvider MimeTypeProvider = PlatformProvider.GetImplementation<IMimeTypeProvider>();
        private static MimeSerializer GetDefaultMimeSerializer() => MimeSerializer.Default;

        /// <summary>
        /// Opens an account data file.
        /// </summary>
        /// <param name="coreApi9">The core API 9.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileAccess">The file access.</param>
        /// <returns></returns>
        public static Stream OpenAccountData(this ICoreApi9 coreApi9, string fileName, FileAccess fileAccess)
        {
            switch (fileAccess)
            {
                case FileAccess.Read:
                    var data = coreApi9.GetAccountData(fileName);
                    // A null result means the file does not exist, and callers get a null stream
                    // rather than an empty one.
                    return data == null ? null : new MemoryStream(data);
                case FileAccess.Write:
                    var buffer = new MemoryStream();
                    var eventStream = new EventStream(buffer, null);
                    // Nothing is sent while writing. The whole buffer is stored in one
                    // SetAccountData call when the returned stream is disposed, so callers must
                    // dispose it.
                    eventStream.Disposed += (sender, e) => coreApi9.SetAccountData(fileName, buffer.ToArray());
                    return eventStream;
                case FileAccess.ReadWrite:
                    // Reading and writing use separate in-memory copies, so combined access is
                    // refused.
                    throw new InvalidOperationException();
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileAccess), fileAccess, null);
            }
        }

        /// <summary>
        /// Loads the account data text, then deserialize JSON data.
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="coreApi9">The core API9.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="mimeSerializer">The mime serializer.</param>
        /// <returns></returns>
        public static TObject LoadAccountData<TObject>(this ICoreApi9 coreApi9, string fileName, MimeSerializer mimeSerializer = null)
        {
            // The MIME type derived from the file name selects the format. A missing file yields
            // default(TObject).
            using (var stream = coreApi9.OpenAccountData(fileName, FileAccess.Read))
                return stream == null ? default(TObject) : (mimeSerializer ?? GetDefaultMimeSerializer()).Deserialize<TObject>(stream, MimeTypeProvider.GetMimeTypeByName(fileName));
        }

        /// <summary>
        /// Stores an object as JSON data.
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="coreApi9">The core API9.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="o">The object.</param>
        /// <param name="mimeSerializer">The mime serializer.</param>
        public static void SaveAccountData<TObject>(this ICoreApi9 coreApi9, string fileName, TObject o, MimeSerializer mimeSerializer = null)
        {
            // Disposal at the end of the using block is what actually stores the data.
            using (var stream = coreApi9.OpenAccountData(fileName, FileAccess.Write))
                (mimeSerializer ?? GetDefaultMimeSerializer()).Serialize(stream, o, MimeTypeProvider.GetMimeTypeByName(fileName));
        }

        /// <summary>
        /// Deletes the account data.
        /// </summary>
        /// <param name="coreApi9">The core API9.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void DeleteAccountData(this ICoreApi9 coreApi9, string fileName)
        {
            // Storing null content is how deletion is expressed.
            coreApi9.SetAccountData(fileName, null);
        }
    }
}
