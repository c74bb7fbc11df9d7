// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Status code on async job.
/// </summary>
public enum AsyncJobStatusCode
{
    /// <summary>
    /// First member, so it is the default value of an unset field.
    /// </summary>
    undefined,

    notStarted,

    inProgress,

    completed,

    updating,

    failed,

    deletePending,

    deleteFailed,

    waiting,
}
