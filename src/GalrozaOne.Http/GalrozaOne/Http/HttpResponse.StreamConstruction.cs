using System.IO;
using System.Net;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http;

public partial class HttpResponse
{
    /// <summary>
    /// An empty response, to be read from a stream.
    /// </summary>
    private HttpResponse()
    {
    }

    /// <summary>
    /// Writes the response with the given protocol options, without its body for a HEAD request.
    /// </summary>
    public void WriteToStream(Stream stream, HttpProtocolOptions protocolOptions, bool head = false, ContentWriterPipeline? pipeline = null)
        => WriteToStream(stream, pipeline, protocolOptions, head);
}
