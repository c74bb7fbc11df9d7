namespace GalrozaOne.Security;

/// <summary>
/// Private key credential
/// </summary>
public class SerializablePrivateKeyCredential
{
    /// <summary>
    /// Used as the first field of the literal produced by ToLiteral.
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// The blob must not contain '~', because ReadLiteral splits on it and keeps only the first two
    /// parts.
    /// </summary>
    public string? PrivateKeyBlob { get; set; }

    /// <summary>
    /// To the literal.
    /// </summary>
    /// <returns></returns>
    public string ToLiteral() => $"{UserName}~{PrivateKeyBlob}";

    /// <summary>
    /// Reads from literal
    /// </summary>
    public void ReadLiteral(string s)
    {
        // A string with no '~' leaves parts with a single element, so reading parts[1] throws
        // IndexOutOfRangeException.
        var parts = s.Split('~');
        UserName = parts[0];
        PrivateKeyBlob = parts[1];
    }

    /// <summary>
    /// Reads from literal
    /// </summary>
    public static SerializablePrivateKeyCredential FromLiteral(string s)
    {
        // This is a new instance filled through ReadLiteral, so it follows the same parsing rules.
        var result = new SerializablePrivateKeyCredential();
        result.ReadLiteral(s);
        return result;
    }
}
