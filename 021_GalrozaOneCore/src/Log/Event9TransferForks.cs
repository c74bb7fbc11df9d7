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
    /// <summary>Data fork only.</summary>
    [Description("with-data")]
    WithData = 2,
    /// <summary>Data and alternative data forks.</summary>
    [Description("with-alternative-data")]
    WithAlternativeData = 3,
}
