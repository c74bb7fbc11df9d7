using GalrozaOne.Core.Backup;

/// <summary>
/// Helpers for backup controllers
/// </summary>
internal static class BackupControllerExtensions
{
	/// <summary>
	/// Determines whether this backup controller is still working.
	/// </summary>
	public static bool IsRunning(this IBackupController controller)
	{
		// A null controller is treated as not running.
		if (controller == null)
			return false;
		var state = controller.ControllerState;
		// The default state and Paused both count as not running; every other state counts as
		// running.
		return state != default(BackupControllerState) && state != BackupControllerState.Paused;
	}

	/// <summary>
	/// Determines whether this backup controller was interrupted by the user.
	/// </summary>
	public static bool IsUserInterrupted(this IBackupController? controller)
		=> controller?.ControllerState == BackupControllerState.UserInterrupted;
}
