using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// Serializer and deserializer of DAV object
/// </summary>
public static class WebDavSerializer
{
    /// <summary>
    /// Deserializes the specified object from the stream.
    /// </summary>
    /// <typeparam name="TDav">The type of the dav.</typeparam>
    /// <param name="xml">The XML.</param>
    /// <returns></returns>
    public static TDav? Deserialize<TDav>(Stream xml)
    {
        var serializer = new XmlSerializer(typeof(TDav));
        // Disposing the reader also closes the caller's stream.
        using var sr = new StreamReader(xml);
        // Clearing the resolver stops external entities and DTDs from being fetched while reading
        // server XML.
        using var reader = new XmlTextReader(sr) { XmlResolver = null };
        return (TDav?)serializer.Deserialize(reader);
    }

    /// <summary>
    /// Serializes the specified object to a stream
    /// </summary>
    /// <typeparam name="TDav">the object type</typeparam>
    /// <param name="dav">the object</param>
    /// <param name="output">The output.</param>
    /// <returns></returns>
    public static void Serialize<TDav>(TDav dav, Stream output)
    {
        var serializer = new XmlSerializer(typeof(TDav));
        var settings = new XmlWriterSettings
        {
            Indent = true,
            OmitXmlDeclaration = false,
            Encoding = Encoding.UTF8
        };

        // we need to serialize on stream first, because XmlWriter may alter output stream
        // and we need then to send the length
        using var outputBuffer = new MemoryStream();
        // The writer must be disposed before copying so all buffered XML is flushed into the
        // memory stream.
        using (var writer = XmlWriter.Create(outputBuffer, settings))
        {
            var ns = new XmlSerializerNamespaces();
            // Binds the DAV: namespace to the D prefix so elements are written as D:name instead
            // of with a generated prefix.
            ns.Add("D", "DAV:");
            serializer.Serialize(writer, dav, ns);
        }

        // Rewinds the buffer, then copies the finished document so the caller gets complete bytes
        // whose length is known.
        outputBuffer.SeekToBegin().CopyTo(output);
    }
}
