using System;
using GalrozaOne.Formattable;

namespace GalrozaOne.Utility;

/// <summary>
/// Members of <see cref="DateTimeOffsetUtility"/> that its callers name
/// </summary>
public static class DateTimeOffsetUtilityExtensions
{
    extension(DateTimeOffsetUtility)
    {
        /// <summary>
        /// Gets the date as a formattable value.
        /// </summary>
        public static FormattableDateTime ToFormattable(DateTimeOffset dateTimeOffset) => new(dateTimeOffset);
    }
}
