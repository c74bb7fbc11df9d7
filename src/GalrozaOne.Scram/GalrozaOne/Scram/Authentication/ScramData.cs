using System.Collections.Immutable;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using GalrozaOne.Scram.Collections;
using System.Runtime.Serialization;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// Parsed data from client final message, server first message or server final message.
/// </summary>
[DebuggerDisplay("{" + nameof(Literal) + "}")]
[DataContract(Name = nameof(ScramData))]
public record ScramData
{
    private readonly OrderPreservingDictionary<string, ScramValue> _data = new();
    private readonly Gs2Header? _header;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramData"/> class.
    /// </summary>
    public ScramData(Gs2Header? header = null)
    {
        Header = header;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScramData"/> class. It's a copy objects
    /// </summary>
    protected ScramData(ScramData scramData)
    {
        // The dictionary is copied so changes to the copy never reach the source record.
        _data = new OrderPreservingDictionary<string, ScramValue>(scramData._data);
        Header = scramData.Header;
    }

    private ScramData(Gs2Header? header, IEnumerable<KeyValuePair<string, ScramValue>> data)
    {
        Header = header;
        foreach (var a in data)
        {
            _data.Add(a);
        }
    }

    /// <summary>
    /// First value (raw for client/server first messages). May be null when from data without GS2 header.
    /// </summary>
    public Gs2Header? Header
    {
        get => _header;
        init => _header = value;
    }

    /// <summary>
    /// First value as its literal string
    /// </summary>
    [DataMember(Name = nameof(Header), EmitDefaultValue = false)]
    public string? SerializableHeader
    {
        get => Header?.Literal;
        init
        {
            // A header literal that fails to parse is ignored, leaving Header null instead of
            // failing deserialization.
            try
            {
                if (!string.IsNullOrEmpty(value))
                    Header = new(value);
            }
            catch (SerializationException)
            {
            }
        }
    }

    /// <summary>
    /// Rest of message, like "n=user,r=nonce"
    /// </summary>
    [DataMember]
    public string Bare
    {
        // Fields are emitted in insertion order, which the order-preserving dictionary keeps, so
        // rebuilt messages keep the order they were parsed or set in.
        get => string.Join(',', _data.Select(a => a.Value.GetLiteral(a.Key)));
        init
        {
            // Entries without a value are dropped, so a bare string such as "n=u,x" round-trips
            // only as "n=u".
            _data ??= new();
            foreach (var keyValuePair in Clean(Parse(value)))
            {
                _data.Add(keyValuePair);
            }
        }
    }

    /// <summary>
    /// Raw value ("gs2-header + bare")
    /// </summary>
    public string Literal => Header != null ? Header.Literal + Bare : Bare;

    /// <summary>
    /// Gets the <see cref="Literal"/> as a base64 string.
    /// </summary>
    public string LiteralBase64 => Convert.ToBase64String(Encoding.UTF8.GetBytes(Literal));

    /// <summary>
    /// Username
    /// </summary>
    public string? User
    {
        // Decoding runs in the reverse order of encoding: "=2C" is restored before "=3D", so a
        // name holding "=2C" literally, stored as "=3D2C", comes back intact.
        get => GetString("n")?.Replace("=2C", ",").Replace("=3D", "=");
        // "=" must be escaped before "," is, or the "=" introduced by "=2C" would be escaped
        // again.
        init => SetString("n", value?.Replace("=", "=3D").Replace(",", "=2C"));
    }

    /// <summary>
    /// Nonce, or a.k.a. 'r'
    /// </summary>
    public string? Nonce
    {
        get => GetString("r");
        init => SetString("r", value);
    }

    /// <summary>
    /// Salt, or a.k.a 's'
    /// </summary>
    public ImmutableArray<byte>? Salt
    {
        get => GetBytes("s");
        init => SetBytes("s", value);
    }

    /// <summary>
    /// Iterations, or a.k.a. 'i'
    /// </summary>
    public int? Iterations
    {
        // A missing or non-numeric "i" yields null instead of throwing.
        get => int.TryParse(GetString("i"), out var it) ? it : null;
        // Invariant culture keeps the value plain ASCII digits regardless of the thread culture.
        init => SetString("i", value?.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// ClientProof, or a.k.a. 'p'
    /// </summary>
    public ImmutableArray<byte>? ClientProof
    {
        get => GetBytes("p");
        init => SetBytes("p", value);
    }

    /// <summary>
    /// ServerSignature, or a.k.a 'v'
    /// </summary>
    public ImmutableArray<byte>? ServerSignature
    {
        get => GetBytes("v");
        init => SetBytes("v", value);
    }


    /// <summary>
    /// ChannelBinding, or a.k.a 'c'
    /// </summary>
    public Gs2Header? Channel
    {
        get
        {
            var buffer = GetBytes("c");
            // The channel-binding field carries a GS2 header as base64; it is decoded back to its
            // ASCII literal.
            return buffer == null ? null : new(Encoding.ASCII.GetString(buffer.Value.AsSpan()));
        }
        init
        {
            if (value == null)
                SetString("c", null);
            else
                SetBytes("c", ImmutableCollectionsMarshal.AsImmutableArray(Encoding.ASCII.GetBytes(value.Literal)));
        }
    }

    /// <summary>
    /// Loads SCRAM data from base64-encoded data.
    /// </summary>
    /// <param name="base64Data">The base64 data.</param>
    /// <param name="expectHeader">if set to <c>true</c> [expect header].</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Invalid data</exception>
    public static ScramData? FromData(string? base64Data, bool expectHeader)
    {
        if (base64Data == null) return null;
        // Throws FormatException when the input is not valid base64.
        var message = Encoding.UTF8.GetString(Convert.FromBase64String(base64Data));
        var data = Parse(message).ToImmutableArray();
        if (!expectHeader)
            return new(null, data);
        // The GS2 header spans the first two comma-separated fields, so the second comma ends it;
        // with "n,,n=user,r=abc" the header is "n,," and headerEnd points at index 2.
        var headerEnd = message.IndexOf(',', message.IndexOf(',') + 1);
        if (headerEnd < 0)
            throw new FormatException("Invalid data");
        // The header keeps its trailing comma so Literal can concatenate it directly with Bare;
        // the first two parsed entries belong to the header and are skipped.
        return new(new(message[..(headerEnd + 1)]), Clean(data.Skip(2)));
    }

    private static IEnumerable<KeyValuePair<string, ScramValue>> Parse(string message)
    {
        foreach (var a in message.Split(','))
        {
            // Only the first '=' splits, so base64 padding in the value stays part of it; a field
            // with no '=' or starting with one yields a null value that Clean later drops.
            var eq = a.IndexOf('=');
            if (eq > 0)
                yield return new(a[..eq], new(a[(eq + 1)..]));
            else
                yield return new(a, null);
        }
    }

    private ImmutableArray<byte>? GetBytes(string name) => _data.TryGetValue(name, out var value) ? value.ByteValue : null;

    private string? GetString(string name) => _data.TryGetValue(name, out var value) ? value.Value : null;

    private void SetString(string name, string? value)
    {
        // A null value removes the field, so clearing a property also drops it from Bare.
        if (value != null)
            _data[name] = new ScramValue(value);
        else
            _data.Remove(name);
    }

    private void SetBytes(string name, ImmutableArray<byte>? value)
    {
        if (value != null)
            _data[name] = new ScramValue(value.Value);
        else
            _data.Remove(name);
    }

    private static IEnumerable<KeyValuePair<string, ScramValue>> Clean(IEnumerable<KeyValuePair<string, ScramValue>> e) => e
        .Where(a => a.Value != null).Select(a => new KeyValuePair<string, ScramValue>(a.Key, a.Value));
}
