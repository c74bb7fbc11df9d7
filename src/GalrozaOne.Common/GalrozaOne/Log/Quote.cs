using System.Collections.Generic;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// A quoting scheme for space-separated literals: fields holding separators are enclosed in the quote character.
/// </summary>
public sealed class Quote
{
    /// <summary>
    /// Fields enclosed in double quotes, a quote in a field being doubled.
    /// </summary>
    public static readonly Quote DoubleQuote = new("\"");

    private readonly string _quote;

    private Quote(string quote) => _quote = quote;

    /// <summary>
    /// Splits the literal into its fields, removing the quotes.
    /// </summary>
    public IEnumerable<string> Split(string literal, string separator = " ") => literal.SplitQuotes(separator, _quote);
}
