namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Indicates certificate purpose (look it up in the X509KeyUsageFlags)
/// </summary>
[Flags]
public enum CertificatePurpose
{
    ServerSideAuthentication = 1,
    ClientSideAuthentication = 2,
    /// <summary>
    /// Both flags together; testing with HasFlag(Authentication) requires that both sides are set.
    /// </summary>
    Authentication = ServerSideAuthentication | ClientSideAuthentication,
}
