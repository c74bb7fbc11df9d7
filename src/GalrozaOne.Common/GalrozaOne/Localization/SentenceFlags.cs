using System;

namespace GalrozaOne.Localization;

/// <summary>
///     Sentence formatting options
/// </summary>
[Flags]
public enum SentenceFlags
{
    /// <summary>
    ///     Capitalize the first letter
    /// </summary>
    CapitalizeFirstLetter = 1,

    /// <summary>
    ///     Force a dot at the end
    /// </summary>
    ForceEndDot = 2,

    /// <summary>
    ///     Remove the dot at the end
    /// </summary>
    RemoveEndDot = 4,

    /// <summary>
    ///     Default
    /// </summary>
    Default = CapitalizeFirstLetter | ForceEndDot
}
