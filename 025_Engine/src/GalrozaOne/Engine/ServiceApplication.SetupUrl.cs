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
}
