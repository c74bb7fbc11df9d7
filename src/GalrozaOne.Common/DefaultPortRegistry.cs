/// <summary>
/// Maps six URI scheme names to default port numbers by calling UriUtility.RegisterDefaultPort once
/// per scheme, inside one static method marked as used implicitly; smtpes and smtps both get port
/// 587.
/// </summary>
internal static class DefaultPortRegistry
{
    [JetBrains.Annotations.UsedImplicitly]
    public static void RegisterStandardPorts()
    {
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("socks", 1080);
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("ntp", 123);
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("smtp", 25);
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("smtpes", 587);
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("smtps", 587);
        GalrozaOne.Net.Utility.UriUtility.RegisterDefaultPort("ssmtps", 465);
    }
}
