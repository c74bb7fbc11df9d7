using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalrozaOne.Dimensional;

/// <summary>
/// Format information that translates unit labels: put it in a format provider to show units in a culture's words.
/// A unit without translation keeps its label.
/// </summary>
public class UnitTranslatorFormatInfo : IFormatProvider
{
    private readonly Dictionary<(string Culture, string Unit, bool Short), string?> _translations = new();

    /// <summary>
    /// Adds the translation of a unit for a culture (and its neutral parents).
    /// </summary>
    public void Add(CultureInfo culture, string unit, string? label, bool shortLabel = true)
        => _translations[(culture.Name, unit, shortLabel)] = label;

    /// <summary>
    /// Gets the label of a unit; null hides the unit.
    /// </summary>
    /// <param name="unit">The unit.</param>
    /// <param name="culture">The culture (the current one when null).</param>
    /// <param name="quantity">Whether the unit measures a quantity (not used by this translator).</param>
    /// <param name="shortLabel">Whether a short label is wanted; null hides the unit.</param>
    public virtual string? GetUnit(string? unit, CultureInfo? culture, bool? quantity, bool? shortLabel)
    {
        if (unit == null || shortLabel == null)
            return shortLabel == null ? null : unit;
        for (var c = culture ?? CultureInfo.CurrentCulture; ; c = c.Parent)
        {
            if (_translations.TryGetValue((c.Name, unit, shortLabel.Value), out var label))
                return label;
            if (c.Equals(CultureInfo.InvariantCulture))
                return unit;
        }
    }

    public object? GetFormat(Type? formatType) => formatType == typeof(UnitTranslatorFormatInfo) ? this : null;
}
