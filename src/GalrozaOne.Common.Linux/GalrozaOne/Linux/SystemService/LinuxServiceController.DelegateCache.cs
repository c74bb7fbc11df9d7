using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Utility;

namespace GalrozaOne.Linux.SystemService;

public partial class LinuxServiceController
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Runs the extracted setup script to install the service; returns its exit code.
        /// </summary>
        public int InstallWithSetup(string setupPath) => RunSetup(setupPath, "install");

        /// <summary>
        /// Runs the extracted setup script to uninstall the service; returns its exit code.
        /// </summary>
        public int UninstallWithSetup(string setupPath) => RunSetup(setupPath, "uninstall");

        private static int RunSetup(string setupPath, string action)
        {
            var (exitCode, output) = ProcessUtility.Run(setupPath, CommandLineArguments.FromArguments(action));
            Log.Log9.WriteDebug($"Service {action} result={exitCode}, output={output}");
            return exitCode;
        }
    }
}
