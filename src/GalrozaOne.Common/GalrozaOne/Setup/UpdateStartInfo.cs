using System.Diagnostics;
using GalrozaOne.Information;
using GalrozaOne.Log;

namespace GalrozaOne.Setup
{
    /// <summary>
    /// Update start object
    /// </summary>
    public class UpdateStartInfo
    {
        private readonly ProcessStartInfo _processStartInfo;
        private readonly bool _mustWait;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateStartInfo"/> class.
        /// </summary>
        /// <param name="processStartInfo">The process start information.</param>
        /// <param name="mustWait">if set to <c>true</c> [must wait].</param>
        public UpdateStartInfo(ProcessStartInfo processStartInfo, bool mustWait)
        {
            _processStartInfo = processStartInfo;
            _mustWait = mustWait;
        }

        public ProcessStartInfo ProcessStartInfo => _processStartInfo;

        /// <summary>
        /// Gets a value indicating whether [must wait].
        /// </summary>
        /// <value><c>true</c> if [must wait]; otherwise, <c>false</c>.</value>
        public bool MustWait => _mustWait;

        public static implicit operator ProcessStartInfo(UpdateStartInfo updateStartInfo) => updateStartInfo.ProcessStartInfo;

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <returns>
        /// <c>true</c> if update process completed without error
        /// </returns>
        public bool Run(bool waitForExit)
        {
            Process? updateProcess = null;
            try
            {
                Log9.WriteDebug("Running update");
                updateProcess = Process.Start(ProcessStartInfo);
                if (!waitForExit)
                    return true;
                // Process.Start can return null without throwing, for example when an existing
                // process is reused, so that case is logged as a failure.
                if (updateProcess != null)
                {
                    updateProcess.WaitForExit();
                    if (updateProcess.ExitCode == 0)
                        return true;
                    // Failures are logged together with the installed antivirus products, since
                    // these can block or alter the update process.
                    Log9.WriteError($"Update process returned code {updateProcess.ExitCode} (antiviruses={GetAntiVirusesInformation()})");
                }
                else
                    Log9.WriteError($"Process was not started (antiviruses={GetAntiVirusesInformation()})");
            }
            catch (Exception ex)
            {
                // No exception leaves this method; it is logged and reported as false.
                Log9.WriteError($"Exception while trying to update (antiviruses={GetAntiVirusesInformation()}): {ex}");
            }
            return false;
        }

        private static string GetAntiVirusesInformation()
        {
            var antiViruses = OSInformation.GetAntiviruses();
            // A null list from the OS query is logged as "-" so the message always holds a value.
            if (antiViruses == null)
                return "-";
            return string.Join(", ", antiViruses);
        }
    }
}
