using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Serialization;

/// <summary>
/// Plain configuration reader
/// </summary>
internal sealed class KeyValueConfigurationReader : IConfigurationReader
{
    /// <summary>
    /// The immutable dictionary
    /// </summary>
    private readonly ImmutableDictionary<string, ImmutableArray<string>?> _immutableDictionary;

    /// <summary>
    /// The identifier
    /// </summary>
    private readonly string _id;

    /// <summary>
    /// The key value formatter
    /// </summary>
    private static readonly KeyValueFormatter KeyValueFormatter = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyValueConfigurationReader"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="stream">The stream.</param>
    public KeyValueConfigurationReader(string id, Stream stream)
    {
        // The stream is disposed along with the reader, so the caller cannot use it after this
        // constructor.
        _id = id;
        using var streamReader = new StreamReader(stream);
        // The whole stream is parsed once here. Later lookups only read from the dictionary.
        _immutableDictionary = ReadValues(streamReader);
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string ID => _id;

    /// <summary>
    /// Gets a value indicating whether this instance is inherited.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is inherited; otherwise, <c>false</c>.
    /// </value>
    public bool IsInherited => false;

    /// <summary>
    /// Tries the get.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public bool TryGet(string key, out ImmutableArray<string>? value) => _immutableDictionary.TryGetValue(key, out value);

    /// <summary>
    /// Parses the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    protected static ImmutableDictionary<string, ImmutableArray<string>?> ReadValues(TextReader reader) => KeyValueFormatter.Read(reader).ToImmutableDictionary(k => k.Key, k => ParseLines(k.Value), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Splits the specified values.
    /// </summary>
    /// <param name="values">The values.</param>
    protected static ImmutableArray<string>? ParseLines(string values) => ImmutableCollectionsMarshal.AsImmutableArray(values.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries).ToArray());
}
