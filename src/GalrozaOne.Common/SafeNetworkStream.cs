using System.IO;
using System.Net.Sockets;

/// <summary>
/// Network stream that reports end of stream instead of I/O errors
/// </summary>
internal sealed class SafeNetworkStream : NetworkStream
{
    /// <summary>
    /// Once set, every later read returns 0 without touching the socket.
    /// </summary>
    private bool _ended;

    public SafeNetworkStream(Socket socket, bool ownsSocket)
        : base(socket, ownsSocket)
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_ended)
            return 0;
        try
        {
            return base.Read(buffer, offset, count);
        }
        catch (IOException)
        {
        }

        // An IOException is turned into end of stream, so callers see a short read, not an error.
        _ended = true;
        return 0;
    }
}
