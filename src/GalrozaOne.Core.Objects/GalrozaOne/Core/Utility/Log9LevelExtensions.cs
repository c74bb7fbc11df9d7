/*
 * Converts a log level to a supervision priority: Warning, Error and Alert become Minor, Major and
 * Critical.
 */
using GalrozaOne.Core.Objects;
using GalrozaOne.Log;

namespace GalrozaOne.Core.Utility;

public static class Log9LevelExtensions
{
    /// <summary>
    /// Any other level falls to None rather than throwing.
    /// </summary>
    public static PriorityLevel ToPriorityLevel(this Log9Level level) => level switch
    {
        Log9Level.Warning => PriorityLevel.Minor,
        Log9Level.Error => PriorityLevel.Major,
        Log9Level.Alert => PriorityLevel.Critical,
        _ => PriorityLevel.None,
    };
}
