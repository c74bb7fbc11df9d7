/*
 * Builds a two-stage update shell script, writes it to a fast temporary directory, and returns
 * start info that runs it with the given shell. Run with no argument, the script only installs a
 * root cron entry that reruns it with "auto" every minute; that rerun does the actual work.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System.Text;

namespace GalrozaOne.Linux.Setup;

public abstract class LinuxSetupProvider : GalrozaOne.Setup.SetupProvider
{
    static protected GalrozaOne.Setup.UpdateStartInfo StartDetachedUpdate(EntryPath setupPath, string command, string shell = "/bin/bash", string extraPath = "")
    {
        var fileSystem = UnifiedFileSystem9.Local;
        var tempDir = fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetFastTempDirectory();
        var tempPath = tempDir / "arxone-upgrade.sh";
        var tempPathPlatform = tempPath.ToPlatform();
        var setupPathPlatform = setupPath.ToPlatform();
        // A leading colon is added so extraPath can be appended to the current PATH: "/opt/x"
        // gives "PATH=<current>:/opt/x", and an empty value adds nothing.
        if (!extraPath.IsNullOrEmpty())
        {
            if (!extraPath.StartsWith(':'))
                extraPath = $":{extraPath}";
        }

        var path = Environment.GetEnvironmentVariable("PATH");

        command = command.Format(new Dictionary<string, object>
        {
            {"setupPath", setupPathPlatform},
        });

        // The second stage deletes the cron file before anything else, so later minutes do not
        // rerun it, then runs the command and removes both the setup file and the script itself.
        var script = $$"""
#{{shell}}

if [ "$1" == "" ]; then
    echo PATH={{path}}{{extraPath}} > "/etc/cron.d/arxone-upgrade-once"
    echo '*       *       *       *       *       root    {{shell}} "{{tempPathPlatform}}" auto > /var/log/galroza-one-backup-upgrade.log 2>&1' >> "/etc/cron.d/arxone-upgrade-once"
    chmod 600 "/etc/cron.d/arxone-upgrade-once"
    exit 0
fi

rm -f "/etc/cron.d/arxone-upgrade-once"

{{command}}

rm "{{setupPathPlatform}}"
rm -f "{{tempPathPlatform}}"

""".ToUnixNewLines();

        fileSystem.Write(tempPath, Encoding.ASCII.GetBytes(script));
        return new GalrozaOne.Setup.UpdateStartInfo(new System.Diagnostics.ProcessStartInfo
        {
            FileName = shell,
            WorkingDirectory = tempDir.ToPlatform(),
            UseShellExecute = false,
            Arguments = $@"""{tempPathPlatform}""",
        }, true);
    }
}
