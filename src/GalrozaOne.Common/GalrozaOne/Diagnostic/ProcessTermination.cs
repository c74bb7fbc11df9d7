using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// Parameters for process termination
/// </summary>
public record ProcessTermination
{
	/// <summary>
	/// Gets the global wait.
	/// </summary>
	/// <value>The wait aka timeout.</value>
	public TimeSpan Wait { get; init; } = 3.Seconds();

	/// <summary>
	/// Gets the wait slice.
	/// </summary>
	/// <value>The wait slice.</value>
	public TimeSpan WaitSlice { get; init; } = 1.Seconds();

	/// <summary>
	/// Gets a default instance that forces immediate termination without waiting for process to end smoothly.
	/// </summary>
	public static readonly ProcessTermination DefaultForce = new() { Force = true };

	/// <summary>
	/// Gets a value indicating whether to force termination.
	/// </summary>
	/// <value><c>true</c> if forcing; otherwise, <c>false</c>.</value>
	public bool Force { get; init; }
}
