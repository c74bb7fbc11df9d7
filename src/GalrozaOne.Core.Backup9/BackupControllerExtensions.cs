using GalrozaOne.Core.Backup;

/// <summary>
/// Helpers for backup controllers
/// </summary>
internal static class BackupControllerExtensions
{
	/// <summary>
	/// Determines whether the session of this backup controller has ended (interrupted or timed out).
	/// </summary>
	public static bool HasSessionEnded(this IBackupController controller)
	{
		// A null controller is treated as not ended.
		if (controller == null)
			return false;
		var state = controller.ControllerState;
		// The default state and Paused both count as not ended; every other state counts as
		// ended.
		return state != default(BackupControllerState) && state != BackupControllerState.Paused;
	}

	/// <summary>
	/// Determines whether this backup controller was interrupted by the user.
	/// </summary>
	public static bool IsUserInterrupted(this IBackupController? controller)
		=> controller?.ControllerState == BackupControllerState.UserInterrupted;
}
