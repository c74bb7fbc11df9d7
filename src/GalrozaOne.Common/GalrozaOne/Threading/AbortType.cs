using System;

namespace GalrozaOne.Threading;

/// <summary>
///     Tells whether and how a task has to abort
/// </summary>
public delegate AbortType AbortDelegate();

/// <summary>
///     Type of abort
/// </summary>
public enum AbortType
{
    /// <summary>
    /// Continue task to finish
    /// </summary>
    Continue,

    /// <summary>
    /// Stop task as soon as possible - don't call known "finish" methods
    /// </summary>
    AsSoonAsPossible,

    /// <summary>
    /// Stop task now - leave shortly.
    /// </summary>
    Now,
}
