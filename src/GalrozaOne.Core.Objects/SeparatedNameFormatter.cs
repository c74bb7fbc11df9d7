/*
 * Builds formatters that accept several hierarchy markers: '>' plus the constructor's characters
 * are all read as hierarchy on parse.
 */
using System.Collections.Generic;
using System.Linq;

internal abstract class SeparatedNameFormatter : SlashAccountNameFormatter
{
    private readonly string _id;
    private readonly char _hierarchyMarker;
    private readonly char[] _allowedCharacters;

    /// <summary>
    /// The last character passed becomes the displayed HierarchyMarker, so at least one is needed;
    /// an empty array makes Last() throw.
    /// </summary>
    protected SeparatedNameFormatter(string id, params char[] mandatoryAllowedCharacters)
    {
        _id = id;
        var allowedCharacters = new List<char> {'>'};
        allowedCharacters.AddRange(mandatoryAllowedCharacters);
        _allowedCharacters = allowedCharacters.ToArray();
        _hierarchyMarker = mandatoryAllowedCharacters.Last();
    }

    public override string ID => _id;
    public override char HierarchyMarker => _hierarchyMarker;
    protected override char[] GetHierarchyMarkers() => _allowedCharacters;
}
