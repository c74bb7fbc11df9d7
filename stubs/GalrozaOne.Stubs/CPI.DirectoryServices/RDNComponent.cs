// Stand-in for CPI.DirectoryServices' RDNComponent (not served by a package registry): one
// attribute type and its unescaped value.
namespace CPI.DirectoryServices;

public sealed class RDNComponent
{
    public RDNComponent(string componentType, string componentValue)
    {
        ComponentType = componentType;
        ComponentValue = componentValue;
    }

    /// <summary>Attribute type as written, e.g. "CN".</summary>
    public string ComponentType { get; }

    /// <summary>Value, with quotes and escapes removed.</summary>
    public string ComponentValue { get; }

    public override string ToString() => ComponentType + "=" + Escape(ComponentValue);

    private static string Escape(string value)
    {
        var escaped = new System.Text.StringBuilder();
        for (var i = 0; i < value.Length; i++)
        {
            var c = value[i];
            if (c is ',' or '+' or '"' or '\\' or '<' or '>' or ';' or '=' || (c == '#' && i == 0) || (c == ' ' && (i == 0 || i == value.Length - 1)))
                escaped.Append('\\');
            escaped.Append(c);
        }
        return escaped.ToString();
    }
}
