using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Objects.Strategy;

/// <summary>
/// A strategy data; direct content
/// </summary>
[DataContract(Name = "StrategyData")]
public partial class StrategyData : StrategyID
{
    /// <summary>
    /// One formatter instance is shared by every StrategyData for parsing raw text.
    /// </summary>
    private static readonly KeyValueFormatter _keyValueFormatter = new();

    private readonly string? _fileName;
    private readonly string? _rawText;

    /// <summary>
    /// Starts empty so that lookups work even when RawText is never set, as with the serialization
    /// constructor.
    /// </summary>
    private readonly ImmutableDictionary<string, KeyValuePair<string, ImmutableArray<string>?>>
        _lines = ImmutableDictionary<string, KeyValuePair<string, ImmutableArray<string>?>>.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="StrategyData"/> class.
    /// </summary>
    public StrategyData(string id, AccountName accountName, string rawText, string? fileName = null) : base(id, accountName)
    {
        // RawText is assigned through its init accessor, which also fills the key lookup.
        RawText = rawText;
        FileName = fileName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StrategyData"/> class for the strategy.
    /// </summary>
    private StrategyData(StrategyID strategyID, string rawText) : this(strategyID.ID, strategyID.Owner, rawText)
    {
    }

    /// <summary>
    /// Constructor for serialization
    /// </summary>
    protected StrategyData()
    {
    }

    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    /// <value>
    /// The name of the file.
    /// </value>
    [DataMember(Name = nameof(FileName), EmitDefaultValue = false)]
    public string? FileName { get => _fileName; init => _fileName = value; }

    /// <summary>
    /// Name, from a (.) entry in Raw
    /// </summary>
    public string? Name
    {
        get
        {
            // The "." key holds the name; its lines are joined with single spaces, so ["My",
            // "plan"] gives "My plan".
            _ = TryGet(".", out var value);
            return value == null ? null : string.Join(" ", value);
        }
    }

    /// <summary>
    /// Gets or sets the raw text.
    /// </summary>
    /// <value>
    /// The raw text.
    /// </value>
    [DataMember(Name = nameof(RawText))]
    public string? RawText
    {
        get => _rawText;
        init
        {
            _rawText = value;
            // Keys are matched ignoring case, so "Name" and "name" are the same entry. A duplicate
            // key that differs only by case makes ToImmutableDictionary throw.
            _lines = Read(_rawText).ToImmutableDictionary(a => a.Key, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Raw lines
    /// </summary>
    public IEnumerable<string> RawLines
        => RawText == null ? Array.Empty<string>() : RawText.Split('\n').Select(a => a.Trim('\r'));

    /// <summary>
    /// Tries to get a value
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public bool TryGet(string key, out ImmutableArray<string>? value)
    {
        // A missing key gives false with a null value, which callers such as Name treat as absent.
        if (!_lines.TryGetValue(key, out var item))
        {
            value = null;
            return false;
        }

        value = item.Value;
        return true;
    }

    /// <summary>
    /// Creates a literal strategy data from values.
    /// </summary>
    /// <param name="strategyID">The strategy ID.</param>
    /// <param name="keyValuePairs">The key value pairs.</param>
    /// <returns></returns>
    public static StrategyData FromValues(StrategyID strategyID, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
    {
        // Each pair becomes one "key=value" line; a value holding line breaks spans several lines
        // of the text.
        using var stringWriter = new StringWriter();
        foreach (var keyValuePair in keyValuePairs)
            stringWriter.WriteLine(keyValuePair.Key + "=" + keyValuePair.Value);
        return new(strategyID, stringWriter.ToString());
    }

    /// <summary>
    /// Creates a file strategy data from stream.
    /// </summary>
    /// <param name="strategyID">The strategy ID.</param>
    /// <param name="source">The source.</param>
    /// <param name="stream">The stream.</param>
    /// <param name="fileName">Name of the file.</param>
    public static StrategyData FromStream(StrategyID strategyID, StrategyDefinitionSource source, Stream stream, string? fileName)
    {
        // The reader is disposed at the end of the block; Retain wraps the caller's stream before
        // it is handed to the reader.
        using var streamReader = new StreamReader(stream.Retain());
        var fileContent = streamReader.ReadToEnd();
        // Neither source nor fileName is stored here; only the text read from the stream is kept.
        return new(strategyID, fileContent);
    }

    /// <summary>
    /// Tries to get file content.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public virtual bool TryGetContent(string fileName, out byte[]? value)
    {
        // This base type holds text only, so no file content is ever found; derived types can
        // override this.
        value = null;
        return false;
    }

    /// <summary>
    /// Reads the specified raw lines.
    /// </summary>
    /// <param name="rawLines">The raw lines.</param>
    private IEnumerable<KeyValuePair<string, ImmutableArray<string>?>> Read(string? rawLines)
    {
        // A null text reads as empty, giving no keys. Each value is split on CR and LF with empty
        // pieces dropped, so "a\r\nb" becomes ["a", "b"].
        foreach (var keyValuePair in _keyValueFormatter.Read(new StringReader(rawLines ?? "")))
            yield return new(keyValuePair.Key, ImmutableCollectionsMarshal.AsImmutableArray(keyValuePair.Value.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                .ToArray()));
    }
}
