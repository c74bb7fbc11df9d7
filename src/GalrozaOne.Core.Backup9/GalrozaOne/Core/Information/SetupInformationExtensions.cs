/*
 * Resolves candidate paths for the backup scheduler executable from setup information: the
 * configured "Scheduler" value comes first, followed by four fixed locations under the install
 * folder. When existence checking is on, each candidate is replaced by the result of a file
 * lookup, and null entries are dropped in either mode.
 */
using GalrozaOne.Information;
using GalrozaOne.IO;
using GalrozaOne.Log;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Core.Information
{
    public static class SetupInformationExtensions
    {
        /// <summary>
        /// Gets the scheduler paths.
        /// </summary>
        public static IEnumerable<string> GetSchedulerPaths(this SetupInformation setupInformation, bool existing = true) =>
            setupInformation
                .GetPaths()
                .Select(p => existing ? FindPath(p) : p)
                .Where(r => r != null);

        /// <summary>
        /// Lazy iterator, so the install path is read and logged only when enumeration starts, and
        /// the order here sets the order callers see.
        /// </summary>
        private static IEnumerable<string> GetPaths(this SetupInformation setupInformation)
        {
            var installPath = setupInformation.GetInstallPath();
            Log9.WriteDebug($"Install path: {installPath}");

            // from parameters
            yield return setupInformation["Scheduler"];

            // "legacy" after 9.3 (version-based folder)
            yield return PathEx.Combine(installPath, "bin", "GalrozaOne.Backup.Scheduler.exe");
            yield return PathEx.Combine(installPath, "GalrozaOne.Backup.Scheduler.exe");

            // "legacy" before 9.3 (version-based folder)
            yield return PathEx.Combine(installPath, "bin", "GalrozaOne.Scheduler.exe");
            yield return PathEx.Combine(installPath, "GalrozaOne.Scheduler.exe");
        }

        /// <summary>
        /// A null lookup result is logged as not found and then removed by the null filter in
        /// GetSchedulerPaths.
        /// </summary>
        private static string FindPath(string path)
        {
            var existing = FileEx.Existing(path);
            Log9.WriteDebug($"{path} {(existing == null ? "not found" : "found")}");
            return existing;
        }

        /// <summary>
        /// Reads the base install folder key, not the version-based one.
        /// </summary>
        public static string GetInstallPath(this SetupInformation setupInformation) =>
            setupInformation[ParametersKeys.InstallBaseFolder];

        public static string GetInstallVersionFolderName(this SetupInformation setupInformation) =>
            setupInformation[ParametersKeys.InstallVersionFolder];
    }
}
