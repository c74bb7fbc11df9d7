/*
 * Numbers four archive event kinds from 1, so a zero value matches none; each Description
 * attribute holds that member's text form.
 */
using System.ComponentModel;

namespace GalrozaOne.Core.Log;

public enum Event9Archive
{
    [Description("deleted")]
    Deleted = 1,
    [Description("out-of-selection")]
    OutOfSelection = 2,
    [Description("filtered-out")]
    FilteredOut = 3,
    /// <summary>Access to the entry was denied.</summary>
    [Description("denied")]
    Denied = 4,
}
