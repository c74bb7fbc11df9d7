using System.Diagnostics;

namespace GalrozaOne.Text;

/// <summary>
/// Unicode character (which, in .NET parlor, is UCS2).
/// </summary>
[DebuggerStepThrough]
public readonly struct UnicodeChar
{
    /// <summary>
    /// Stored as a full 32-bit code point, so characters above 0xFFFF keep a single value.
    /// </summary>
    private readonly uint _code;

    /// <summary>
    /// Initializes a new instance of the <see cref="UnicodeChar"/> struct.
    /// </summary>
    /// <param name="code">The code.</param>
    public UnicodeChar(uint code)
    {
        _code = code;
    }

    /// <summary>
    /// Gets the code.
    /// </summary>
    /// <value>
    /// The code.
    /// </value>
    public uint Code => _code;

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString() => new(this.GetUcs2Chars());

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
        // Only another UnicodeChar can be equal; a boxed char or uint with the same code compares
        // false.
        if (obj is UnicodeChar)
        {
            var unicodeChar = (UnicodeChar)obj;
            return Code == unicodeChar.Code;
        }

        // The ConvertFromUtf32 limits noted for GetUcs2Chars apply to ToString as well.
        return false;
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode() => (int)(Code & 0x7FFFFFFF);
}
