/*
 * Converts account names between a display form and a raw form. The display form uses hierarchy
 * markers and '/' for delegation. The raw form uses '-' for hierarchy and ',' for delegation, with
 * a literal dash doubled. TryParse applies the escaping and ToDisplay undoes it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Text;
using GalrozaOne.Utility;

internal class SlashAccountNameFormatter : AccountNameFormatter
{
    private readonly char[] _allowedCharacters = ['>'];

    public SlashAccountNameFormatter() { }

    /// <summary>
    /// "--" comes first in the alternation so a doubled dash matches as one escaped dash. For
    /// example, raw "a-b--c,d" displays as "a&gt;b-c/d".
    /// </summary>
    private static readonly Regex Multi = RegexFactory.Create("--|-|,", default);
    public override string ID => "v9";
    public override string AllowedCharacters => "abcdefghijklmnopqrstuvwxyz0123456789_.--" + new string(GetHierarchyMarkers()) + ',' + DelegateMarker;
    public override char HierarchyMarker => '>';

    protected virtual char[] GetHierarchyMarkers() => _allowedCharacters;

    public override char DelegateMarker => '/';

    public override string ToDisplay(string? raw)
    {
        if (raw == null)
            return null!;
        return Multi.Replace(raw, ReplaceMarker);
    }

    private string ReplaceMarker(Match match)
    {
        if (match.Value == "-")
            return HierarchyMarker.ToString();
        if (match.Value == ",")
            return DelegateMarker.ToString();
        if (match.Value == "--")
            return "-";
        return match.Value;
    }

    public override AccountName TryParse(string? value)
    {
        if (value!.IsNullOrEmpty())
            return null!;
        value = AccountName.Prepare(value);
        // A single character outside AllowedCharacters makes the whole name fail with null.
        if (!value.All(AllowedCharacters.Contains))
            return null!;
        // Dashes must be doubled before the markers become '-', otherwise those new dashes would
        // be doubled too. For example, "a>b-c/d" becomes "a-b--c,d".
        var raw = value.Replace("-", "--");
        var allowedCharacters = GetHierarchyMarkers();
        foreach (var allowedCharacter in allowedCharacters)
            raw = raw.Replace(allowedCharacter, '-');
        raw = raw.Replace(DelegateMarker, ',');
        return AccountName.FromQualified(raw);
    }
}
