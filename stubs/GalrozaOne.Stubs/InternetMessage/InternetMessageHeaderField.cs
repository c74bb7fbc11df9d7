// Stand-in for the InternetMessage library's header field (RFC 5322 / MIME message reader, not served
// by a package registry): a header's name and raw value, convertible to a structured field type.
namespace InternetMessage.Message;

public class InternetMessageHeaderField
{
    public InternetMessageHeaderField(string name, string value)
    {
        Name = name;
        // Folded lines are joined (RFC 5322, 2.2.3)
        Value = value.Replace("\r\n", "").Replace("\n", "");
    }

    public string Name { get; }

    /// <summary>Value, unfolded, not decoded.</summary>
    public string Value { get; }

    /// <summary>The same field read as another field type (which takes a name and a value).</summary>
    public T To<T>() where T : InternetMessageHeaderField
        => this as T ?? (T)Activator.CreateInstance(typeof(T), Name, Value)!;

    public override string ToString() => Name + ": " + Value;
}
