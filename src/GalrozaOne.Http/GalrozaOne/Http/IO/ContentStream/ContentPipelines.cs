using System.IO;
using GalrozaOne.Http.Processors;

namespace GalrozaOne.Http.IO.ContentStream;

/// <summary>
/// Modules used to read a message body: transfer and content decoders, then checkers.
/// </summary>
public class ContentReaderPipeline
{
    private readonly IHttpModule[] _modules;

    public ContentReaderPipeline(IEnumerable<IHttpModule> modules) => _modules = modules?.Where(m => m != null).ToArray() ?? [];

    public IEnumerable<IContentDecoder> Decoders => _modules.OfType<IContentDecoder>();

    public IEnumerable<IContentChecker> Checkers => _modules.OfType<IContentChecker>();

    /// <summary>
    /// Wraps the stream in the decoders named by a Transfer-Encoding or Content-Encoding value, last applied first.
    /// An empty value selects the decoders for no encoding (the length limit).
    /// </summary>
    public Stream CreateDecoder(Stream stream, string? encodings, HttpHeader httpHeader)
    {
        var names = string.IsNullOrWhiteSpace(encodings)
            ? [""]
            : encodings.Split(',').Select(e => e.Trim()).Where(e => e.Length > 0 && !e.Equals("identity", StringComparison.OrdinalIgnoreCase)).Reverse().ToArray();
        foreach (var name in names)
        {
            var decoder = Decoders.FirstOrDefault(d => string.Equals(d.Encoding, name, StringComparison.OrdinalIgnoreCase));
            if (decoder == null)
            {
                if (name.Length == 0)
                    continue;
                throw new NotSupportedException($"No decoder for encoding \"{name}\"");
            }
            stream = decoder.CreateContentDecoder(stream, httpHeader);
        }
        return stream;
    }

    public static implicit operator ContentReaderPipeline(IHttpModule[] modules) => modules == null ? null : new ContentReaderPipeline(modules);

    public static implicit operator ContentReaderPipeline(List<IHttpModule> modules) => modules == null ? null : new ContentReaderPipeline(modules);
}

/// <summary>
/// Modules used to write a message body: content encoders, then finalizers (length, hashes).
/// </summary>
public class ContentWriterPipeline
{
    private readonly IHttpModule[] _modules;

    public ContentWriterPipeline(IEnumerable<IHttpModule> modules) => _modules = modules?.Where(m => m != null).ToArray() ?? [];

    public IEnumerable<IContentEncoder> ContentEncoders => _modules.OfType<IContentEncoder>();

    public IEnumerable<IContentFinalizer> ContentFinalizers => _modules.OfType<IContentFinalizer>();

    public static implicit operator ContentWriterPipeline(IHttpModule[] modules) => modules == null ? null : new ContentWriterPipeline(modules);

    public static implicit operator ContentWriterPipeline(List<IHttpModule> modules) => modules == null ? null : new ContentWriterPipeline(modules);
}
