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
}
