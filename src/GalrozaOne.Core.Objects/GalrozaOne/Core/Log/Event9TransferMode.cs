/*
 * Numbers four transfer modes from 1, with zero unnamed; each Description attribute gives the text
 * a member is written as.
 */
using System.ComponentModel;

namespace GalrozaOne.Core.Log;

public enum Event9TransferMode
{
    [Description("closed")]
    Closed = 1,
    [Description("component")]
    Component = 2,
    [Description("open")]
    Open = 3,
    /// <summary>Copied from the component system's snapshot.</summary>
    [Description("snapshot")]
    Snapshot = 4,
}
