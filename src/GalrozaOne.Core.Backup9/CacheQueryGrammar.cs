/*
 * Defines token patterns for a small query syntax, covering names, quoted text, comma-separated
 * name lists, clock values, sizes with unit suffixes, hex colours, and '~set' and '~at'
 * directives. Larger tokens are built from smaller ones with the library's &, |, > and AndMaybe
 * combinators. Static fields initialise in textual order, so each token must be declared after
 * every token it uses.
 */
using System.Linq;
using GalrozaOne.Language;
using static GalrozaOne.Language.Token;

internal static class CacheQueryGrammar
{
    static readonly Token NameToken = new StringToken(s =>
    {
        // The predicate checks only the newest character. A non-name first character returns null,
        // and each later character returns whether the name continues.
        var isNameChar = IsNameChar(s.Last());
        if (!isNameChar && s.Length == 1)
            return null;
        return isNameChar;
    }).CaptureAs("");

    static readonly Token HexDigits = new StringToken(s =>
    {
        var isHex = "ABCDEFabcdef0123456789".Contains(s.Last());
        if (!isHex && s.Length == 1)
            return null;
        return isHex;
    }).CaptureAs("");

    static readonly Token SetName = (NameToken | QuotedText).KeepCaptureAs("set");

    /// <summary>
    /// Matches one set name followed by further names, each preceded by WS0N, a comma and WS0N, so
    /// 'a, b,c' fits.
    /// </summary>
    static readonly Token SetNames = SetName.AndMaybe(WS0N & "," & WS0N & SetName, int.MaxValue, 0).CaptureAs("sets");

    public static readonly Token SetCommand = new StringToken("~set", false) > SetName;

    public static readonly Token SetsCommand = new StringToken("~set", false) > SetNames;

    static readonly Token TwoDigits = new CountToken(Digit, 1, 2);

    static readonly Token Digits = new CountToken(Digit, 1, int.MaxValue);

    public static readonly Token ClockValue = Digits
        .AndMaybe(new StringToken(":", false).And(TwoDigits), 1, 0)
        .AndMaybe(new StringToken(":", false).And(TwoDigits), 1, 0);

    public static readonly Token OptionalDigits = new CountToken(Digit, 0, int.MaxValue);

    /// <summary>
    /// Within each prefix the alternatives are listed longest first, so '~kib' is tried before
    /// '~ki' and '~k'.
    /// </summary>
    public static readonly Token SizeUnit = OptionalDigits.ThenMaybe(
        new StringToken("~kib", false).Or("~kb").Or("~ki").Or("~k").Or("~mib").Or("~mb").Or("~mi").Or("~m"),
        false, 1, 0);

    public static readonly Token HexColor = new StringToken("#", false) & HexDigits;

    public static readonly Token PathToken = Text.KeepCaptureAs("path");

    public static readonly Token FilterToken = Text.KeepCaptureAs("filter");

    public static readonly Token SetDirective = N & "~set" > SetName.AndMaybe(WS0N & ":", 1, 0);

    public static readonly Token PathDirective = N & "~at" > PathToken.AndMaybe(WS0N & ":", 1, 0);

    public static bool IsNameChar(char c)
    {
        return char.IsLetterOrDigit(c) || c == '-';
    }
}
