using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.Utility;

namespace GalrozaOne.Text;

/// <summary>
/// Selects categories
/// </summary>
public class CategoryCharSelector : CharSelector
{
    private readonly UnicodeCategory? includeCategory;
    private readonly UnicodeCategory? excludeCategory;
    private readonly int? charMinimum;
    private readonly int? charMaximum;
    private readonly ImmutableArray<UnicodeChar>? includeChars;
    private readonly ImmutableArray<UnicodeChar>? excludeChars;

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryCharSelector" /> class.
    /// </summary>
    /// <param name="excludeCategory">The exclude category.</param>
    /// <param name="includeCategory">The include category.</param>
    /// <param name="minimum">The minimum character.</param>
    /// <param name="maximum">The maximum character.</param>
    /// <param name="includeChars">The include characters.</param>
    /// <param name="excludeChars">The exclude characters.</param>
    /// <param name="includeUnicodeChars">The include Unicode chars.</param>
    /// <param name="excludeUnicodeChars">The exclude Unicode chars.</param>
    public CategoryCharSelector(UnicodeCategory? excludeCategory = null, UnicodeCategory? includeCategory = null,
        int? minimum = null, int? maximum = null, string includeChars = null, string excludeChars = null, UnicodeChar[] includeUnicodeChars = null, UnicodeChar[] excludeUnicodeChars = null)
    {
        this.excludeCategory = excludeCategory;
        this.includeCategory = includeCategory;
        charMinimum = minimum;
        charMaximum = maximum;
        // A string of include characters takes priority over the UnicodeChar array; when both are
        // null the filter stays null, which means "no restriction", not "match nothing".
        this.includeChars = includeChars == null ? includeUnicodeChars == null ? null : ImmutableArray.Create(includeUnicodeChars) : includeChars.GetUnicodeChars().ToImmutableArray();
        this.excludeChars = excludeChars == null ? excludeUnicodeChars == null ? null : ImmutableArray.Create(excludeUnicodeChars) : excludeChars.GetUnicodeChars().ToImmutableArray();
    }

    /// <summary>
    /// Gets the include category.
    /// </summary>
    /// <value>
    /// The include category.
    /// </value>
    public UnicodeCategory? IncludeCategory => includeCategory;

    /// <summary>
    /// Gets the exclude category.
    /// </summary>
    /// <value>
    /// The exclude category.
    /// </value>
    public UnicodeCategory? ExcludeCategory => excludeCategory;

    /// <summary>
    /// Gets the minimum character.
    /// </summary>
    /// <value>
    /// The minimum character.
    /// </value>
    public int? Minimum => charMinimum;

    /// <summary>
    /// Gets the maximum character.
    /// </summary>
    /// <value>
    /// The maximum character.
    /// </value>
    public int? Maximum => charMaximum;

    /// <summary>
    /// Gets the include chars.
    /// </summary>
    /// <value>
    /// The include chars.
    /// </value>
    public ImmutableArray<UnicodeChar>? IncludeChars => includeChars;

    /// <summary>
    /// Gets the exclude chars.
    /// </summary>
    /// <value>
    /// The exclude chars.
    /// </value>
    public ImmutableArray<UnicodeChar>? ExcludeChars => excludeChars;

    /// <summary>
    /// Selects the specified character.
    /// </summary>
    /// <param name="c">The character.</param>
    /// <returns></returns>
    public override bool Select(UnicodeChar c)
    {
        UnicodeCategory? category = null;
        if (ExcludeCategory != null)
        {
            // The category is computed only when a category filter is set, and reused by the
            // include check below. Casting to char keeps only the low 16 bits, so code points
            // above 0xFFFF are classified by a truncated value.
            category = CharUnicodeInfo.GetUnicodeCategory((char)c.Code);
            if (ExcludeCategory.Value.HasAny(category.Value))
                return false;
        }
        if (IncludeCategory != null)
        {
            category ??= CharUnicodeInfo.GetUnicodeCategory((char)c.Code);
            if (!IncludeCategory.Value.HasAny(category.Value))
                return false;
        }
        // All filters must pass; any failing test rejects the character. With no filters set,
        // every character is selected.
        if (ExcludeChars != null && ExcludeChars.Value.Contains(c))
            return false;
        if (IncludeChars != null && !IncludeChars.Value.Contains(c))
            return false;
        // Minimum and maximum are inclusive code point bounds.
        if (Minimum != null && c.Code < Minimum)
            return false;
        if (Maximum != null && c.Code > Maximum)
            return false;
        return true;
    }
}
