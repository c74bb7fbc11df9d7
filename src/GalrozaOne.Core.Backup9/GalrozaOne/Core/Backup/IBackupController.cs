using System;


namespace GalrozaOne.Core.Backup
{
    /// <summary>
    /// This is the interface to control the running copy routine
    /// </summary>
    public interface IBackupController
    {
        /// <summary>
        /// Gets the controller state.
        /// </summary>
        /// <value>
        /// State of the controller.
        /// </value>
        BackupControllerState ControllerState { get; }

        /// <summary>
        /// Registers for state changed.
        /// </summary>
        /// <param name="onStateChanged">The action.</param>
        void RegisterStateTrigger(Action<BackupControllerState> onStateChanged);
    }
}
