namespace GalrozaOne.Server.Objects;

/// <summary>
/// Result of availability
/// </summary>
public enum AvailabilityResult
{
    /// <summary>
    /// Could start lock
    /// </summary>
    Success,
    /// <summary>
    /// Runners are full, too many locks are running, cannot start
    /// </summary>
    RunnersFull,
}
