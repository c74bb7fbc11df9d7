using System;
using System.IO;
using GalrozaOne;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;

/// <summary>
/// Entry stream holding the <see cref="HttpResponse"/> it reads from,
/// which is disposed along with the stream
/// </summary>
/// <seealso cref="EntryStream"/>
internal sealed class HttpEntryStream : EntryStream
{
    private readonly HttpResponse _responseMessage;

    public HttpEntryStream(Stream innerStream, EntryPath entryPath, DateTime lastWriteTime, HttpResponse responseMessage, string contentType, Type streamType)
        : base(innerStream, entryPath, lastWriteTime, EntryForkID.MainData, contentType, streamType)
    {
        _responseMessage = responseMessage;
    }

    /// <summary>
    /// Gets the length of the file
    /// </summary>
    public override long Length => InnerStream.Length;

    /// <summary>
    /// Finalizes the dispose.
    /// </summary>
    protected override void FinalizeDispose()
    {
        // The response is kept alive as long as the stream reads from its body, and released only
        // here when the stream is disposed.
        _responseMessage.Dispose();
    }

    /// <summary>
    /// Gets the response date, or current date
    /// </summary>
    private static DateTime ResponseDate(HttpResponse response)
    {
        // Falls back to the current UTC time when the Date header is absent or cannot be parsed.
        return HttpDate.TryParse(response["Date"]) ?? GalrozaOne.Time.Now.DateTimeUtc;
    }
}
