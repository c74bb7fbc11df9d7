using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Extends the entry change to a lazy structure (will parse entry change on access only)
/// </summary>
/// <seealso cref="EntryChange" />
[DataContract(Name = "LazyEntryChange")]
public class LazyEntryChange : EntryChange
{
    /// <summary>
    /// Gets the literal.
    /// </summary>
    /// <value>
    /// The literal.
    /// </value>
    [DataMember(Name = "Literal")]
    public string Literal { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LazyEntryChange"/> class.
    /// </summary>
    /// <param name="literal">The string.</param>
    public LazyEntryChange(string literal)
    {
        // Only the text is stored here; nothing is parsed until a property is first read, so a
        // malformed line fails at that read, not at construction.
        Literal = literal;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LazyEntryChange"/> class.
    /// </summary>
    /// <param name="literal">The line.</param>
    /// <param name="context">The context.</param>
    protected LazyEntryChange(string literal, StreamingContext context) : this(literal)
    {
    }

    /// <summary>
    /// Stays null until the first property access; later accesses reuse the same parsed instance.
    /// </summary>
    private EntryChange? _entryChange;

    /// <summary>
    /// The ??= check and assignment are not atomic, so concurrent first reads may each parse
    /// Literal; every result comes from the same text.
    /// </summary>
    private EntryChange GetEntryChange() => _entryChange ??= new EntryChange(Literal);

    /// <summary>
    /// creation date; if millis set to 0, not taken into account
    /// </summary>
    /// <value>
    /// The date.
    /// </value>
    public override DateTime Date => GetEntryChange().Date;

    /// <summary>
    /// Entry path (new entry path if rename/move)
    /// </summary>
    /// <value>
    /// The entry path.
    /// </value>
    public override EntryPath EntryPath => GetEntryChange().EntryPath;

    /// <summary>
    /// Gets the namespace.
    /// </summary>
    /// <value>
    /// The namespace.
    /// </value>
    public override string Namespace => GetEntryChange().Namespace;

    /// <summary>
    /// New path (move only)
    /// </summary>
    /// <value>
    /// The new entry path.
    /// </value>
    public override EntryPath? NewEntryPath => GetEntryChange().NewEntryPath;

    /// <summary>
    /// Gets the operation.
    /// </summary>
    /// <value>
    /// The operation.
    /// </value>
    public override EntryChangeOperation Operation => GetEntryChange().Operation;

    /// <summary>
    /// Gets the quota size.
    /// </summary>
    /// <value>
    /// The quota size.
    /// </value>
    public override long QuotaDelta => GetEntryChange().QuotaDelta;


    /// <summary>
    /// To literal's string.
    /// </summary>
    /// <returns></returns>
    public override string ToLiteral() => Literal;

    /// <summary>
    /// Reads the given reader lazily, yielding one entry change per line.
    /// </summary>
    /// <param name="streamReader">The stream reader.</param>
    /// <returns></returns>
    public static IEnumerable<EntryChange> Read(TextReader streamReader)
    {
        // Iterator: lines are read only as the sequence is enumerated, so the reader must stay
        // open until enumeration ends.
        while (true)
        {
            var line = streamReader.ReadLine();
            // ReadLine returns null only at end of input; empty lines still produce an entry.
            if (line == null)
                yield break;
            yield return new LazyEntryChange(line);
        }
    }
}
