using System.Runtime.Serialization;

namespace GalrozaOne.Net.Sms;

/// <summary>
/// Standard SMS that any <see cref="ISmsClient"/> can send and receive
/// </summary>
[DataContract(Name = "Sms")]
public class Sms
{
    /// <summary>
    /// Backing fields let the constructor and init accessors share storage while the properties
    /// stay read-only after construction.
    /// </summary>
    private readonly string _from;
    private readonly string _to;
    private readonly string _text;

    /// <summary>
    /// Gets from.
    /// </summary>
    /// <value>
    /// From.
    /// </value>
    [DataMember(Name = "From")]
    public string From { get => _from; init => _from = value; }

    /// <summary>
    /// Gets to.
    /// </summary>
    /// <value>
    /// To.
    /// </value>
    [DataMember(Name = "To")]
    public string To { get => _to; init => _to = value; }

    /// <summary>
    /// Gets the text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    [DataMember(Name = "Text")]
    public string Text { get => _text; init => _text = value; }

    /// <summary>
    /// Initializes a new instance of the <see cref="Sms" /> class.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <param name="text">The text.</param>
    public Sms(string from, string to, string text)
    {
        // Assigning through the init accessors keeps one write path for both constructor and
        // object-initializer use; values are stored as given, including null.
        From = from;
        To = to;
        Text = text;
    }
}
