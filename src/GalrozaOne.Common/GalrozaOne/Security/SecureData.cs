using System.Collections.Immutable;
using System.Security;
using System.Text;

namespace GalrozaOne.Security;

/// <summary>
/// Contains "secret" data, typically used for passwords.
/// </summary>
public class SecureData
{
    /// <summary>
    /// The secret is always held as UTF-8 bytes, whichever constructor was used.
    /// </summary>
    private readonly SecureBytes _data;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureData"/> class.
    /// </summary>
    /// <param name="s">The secure string.</param>
    public SecureData(SecureString s)
    {
        // The secure string is turned into an ordinary string and then encoded to UTF-8 before it
        // is stored.
        _data = new SecureBytes(Encoding.UTF8.GetBytes(s.ToInsecureString()));
    }

    /// <summary>
    /// The given instance is kept as is, not copied; SecureBytes cannot be changed after
    /// construction anyway.
    /// </summary>
    public SecureData(SecureBytes b)
    {
        _data = b;
    }

    public static implicit operator SecureData(SecureString s) => new SecureData(s);
    public static implicit operator SecureData(SecureBytes b) => new SecureData(b);

    public ImmutableArray<byte> AsBytes() => _data.AsBytes();
}
