using System.ComponentModel;

namespace GalrozaOne.Core.Log;

/// <summary>
/// All is 0 and therefore the default.
/// </summary>
public enum Event9TransferForks
{
    [Description("all")]
    All = 0,
    [Description("partial")]
    Partial = 1,
    /// <summary>The data fork, all that the entry holds: nothing is left out.</summary>
    WithData = All,
    /// <summary>The data and the alternative data forks: all of them.</summary>
    WithAlternativeData = All,
}
