using System.ComponentModel;

namespace GalrozaOne.Core.Log;

/// <summary>
/// Unlike the other event enums this one starts at 0, so VirtualDirectory is the default value.
/// </summary>
public enum Event9Transfer
{
    [Description("virtual directory")]
    VirtualDirectory = 0,
    [Description("new")]
    New = 1,
    [Description("changed")]
    Changed = 2,
    [Description("re-created")]
    ReCreated = 3,
    /// <summary>
    /// The Description strings are the text forms of these values; changing one changes the output.
    /// </summary>
    [Description("corrupted")]
    Corrupted = 4,
    /// <summary>
    /// Previously hidden on server
    /// </summary>
    [Description("associated")]
    Associated = 5,
    [Description("removed")]
    TransferRemove = 6,
    /// <summary>Copy without the post-copy purge.</summary>
    [Description("copy-purge")]
    CopyPurge = 7,
    /// <summary>Test read only: nothing is copied.</summary>
    [Description("test-read")]
    TestRead = 8,
    /// <summary>Backup of a standard entry.</summary>
    [Description("backup")]
    Backup = 9,
}
