#nullable disable
using System.IO;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.Remoting;

/// <summary>
/// HTTP response read from a remoting message, which is released along with it.
/// </summary>
internal sealed class RemoteHttpResponse : HttpResponse
{
    private readonly IMessage _message;

    public RemoteHttpResponse(IMessage message)
        : base(System.Net.HttpStatusCode.OK)
    {
        // The message is held so its streams stay open as long as this response lives.
        this._message = message;
        Stream responseStream = message.GetResponseStream();
        // The stream is retained, so reading it does not close it before the message itself is
        // disposed.
        base.Read(responseStream.Retain(), null);
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing the response releases the remoting message and its streams.
        this._message.Dispose();
    }
}

/// <summary>
/// This allows to have <code>ContentStream</code> not <code>Seek</code>able to close the session.
/// </summary>
internal sealed partial class NonSeekableMemoryStream : MemoryStream
{
    /// <summary>
    ///   <para>Gets a value indicating whether the current stream supports seeking.</para>
    /// </summary>
    public override bool CanSeek => false;

    public NonSeekableMemoryStream(byte[] buffer)
        : base(buffer)
    {
    }
}
