using System.IO;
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
            Assert.True(controller.Uninstall(name));
        }
        Assert.False(File.Exists("/etc/init.d/" + name));
    }
}
