/*
 * Serializes object graphs to property lists and reads them back, using one writer and one reader
 * per instance, shared through the static Instance.
 */
using GalrozaOne.Serialization;
using System.Collections.Generic;
using System.IO;
using PropertyList;
using IDataFormatter = GalrozaOne.Serialization.IDataFormatter;

/// <summary>
/// Property list formatter.
/// </summary>
sealed class PlistDataFormatter : IDataFormatter
{
    private readonly PlistWriter _plistWriter = new PlistWriter();
    private readonly PlistReader _plistReader = new PlistReader();

    /// <summary>
    /// Singleton instance for PlistDataFormatter
    /// </summary>
    public static readonly PlistDataFormatter Instance = new PlistDataFormatter();

    public string MimeType => "application/x-plist";

    public void Serialize(Stream s, object graph, string? contained = null)
        => _plistWriter.Write(graph, s);

    /// <summary>
    /// The root read from the stream is cast to a string-keyed dictionary, so any other root
    /// throws; the second value is always null.
    /// </summary>
    public (object, string?) Deserialize(Stream s)
        => ((Dictionary<string, object>)_plistReader.Read(s), null);
}
