/*
 * Ranks priorities from None at zero up to Critical at three; each Description holds a display
 * label.
 */
using System.ComponentModel;

namespace GalrozaOne.Core.Objects;

public enum PriorityLevel
{
    None = 0,
    [Description("Vigilance")] Minor = 1,
    [Description("Important")] Major = 2,
    [Description("Urgent")] Critical = 3,
}
