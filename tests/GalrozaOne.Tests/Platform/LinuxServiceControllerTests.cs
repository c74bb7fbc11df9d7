/*
 * Installs and uninstalls a real Linux service through LinuxServiceController, so it writes under
 * /etc and /usr/local/lib and needs the rights to do so. The second test swaps in the systemd
 * backend by reflection and asks that backend which unit name a start command would use.
 */
using System;
using System.IO;
using System.Reflection;
using GalrozaOne.Linux.SystemService;
using Xunit;

namespace GalrozaOne.Tests.Platform;

public class LinuxServiceControllerTests
{
    [Fact]
    public void AServiceIsInstalledAndUninstalledThroughTheInitScripts()
    {
        const string name = "galroza-ci-test";
        var controller = new LinuxServiceController();
        try
        {
            Assert.True(controller.Install(name, "/bin/sleep", "3600", "Galroza CI test", "CI test service", false));
            Assert.Contains("/bin/sleep", File.ReadAllText("/usr/local/lib/" + name + "/script.sh"));
            Assert.True(File.Exists("/etc/init.d/" + name));
        }
        finally
        {
            // Uninstall sits in finally so the test service is removed even when an assertion
            // above fails.
            Assert.True(controller.Uninstall(name));
        }
        Assert.False(File.Exists("/etc/init.d/" + name));
    }

    [Fact]
    public void UnderSystemdAServiceIsStartedByTheUnitNameItWasInstalledUnder()
    {
        const string name = "Galroza-CI-Systemd";
        // the backend the controller takes where PID 1 is systemd (setup.sh reaches the systemctl stand-in on PATH)
        var systemd = Activator.CreateInstance(typeof(LinuxServiceController).Assembly.GetType("SystemdCommandProvider")!, true)!;
        var controller = new LinuxServiceController();
        // Setting the private backend field makes Install and Uninstall go through the systemd
        // provider, whatever the host's own init system is.
        typeof(LinuxServiceController).GetField("backend", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(controller, systemd);
        try
        {
            Assert.True(controller.Install(name, "/bin/sleep", "3600", name, "CI test service", true));
            // PrepareServiceCommand returns a tuple whose middle item is the argument list; the
            // first argument is the verb and the second is the unit name.
            var (_, arguments, _) = ((string, string[], bool))systemd.GetType().GetMethod("PrepareServiceCommand")!.Invoke(systemd, new object[] { name, "start" })!;
            Assert.Equal("start", arguments[0]);
            // The unit file must exist under the name that the start command uses, which is the
            // point of the test when that name differs from the mixed-case name given to Install.
            Assert.True(File.Exists("/etc/systemd/system/" + arguments[1] + ".service"));
        }
        finally
        {
            Assert.True(controller.Uninstall(name));
        }
    }
}
