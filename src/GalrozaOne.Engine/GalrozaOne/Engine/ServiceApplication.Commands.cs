using GalrozaOne.Log;

namespace GalrozaOne.Engine;

public static partial class ServiceApplication
{
    /// <summary>
    /// Shows the URL of the setup page, served through the engine's local HTTP server.
    /// </summary>
    private static void ShowSetupUrl()
    {
        Console.WriteLine($"http://localhost:{AutoHttpServer.ConfiguredPort}/setup");
    }

    /// <summary>
    /// The marker that makes the platform a cloud-to-cloud agent (<see cref="GalrozaOne.Information.OSDistributionType.Cloud2Cloud"/>):
    /// the machine ID of the agent, which has no machine of its own to back up.
    /// </summary>
    private const string CloudMachineIdPath = "/usr/local/etc/galroza.one/backup/machine-id";

    /// <summary>
    /// Sets the agent up for cloud-to-cloud backup: writes its machine ID marker, once.
    /// </summary>
    private static void SetupCloud()
    {
        if (File.Exists(CloudMachineIdPath))
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(CloudMachineIdPath)!);
        File.WriteAllText(CloudMachineIdPath, Guid.NewGuid().ToString("N") + "\n");
        Log9.Write($"Agent set up for cloud-to-cloud backup ({CloudMachineIdPath})");
    }
}
