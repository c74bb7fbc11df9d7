/*
 * Reads X.509 certificates embedded as manifest resources whose names end in .cer or .der. It
 * exposes them as an immutable array, which stays empty until Load runs. Each Load replaces the
 * whole set from the given assembly.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Security.Certificates;

/// <summary>
/// Holds certificates.
/// </summary>
public class CertificateStore
{
    private ImmutableArray<X509Certificate2> _certificates = ImmutableArray<X509Certificate2>.Empty;

    /// <summary>
    /// Gets the certificates.
    /// </summary>
    public ImmutableArray<X509Certificate2> Certificates => _certificates;

    private void SetCertificates(ImmutableArray<X509Certificate2> certificates)
    {
        _certificates = certificates;
    }

    public void Load(Assembly assembly)
    {
        // The lazy iterator is fully read before the field is replaced, so readers see either the
        // old set or the complete new one.
        SetCertificates(ImmutableCollectionsMarshal.AsImmutableArray(LoadInternal(assembly).ToArray()));
    }

    private static IEnumerable<X509Certificate2> LoadInternal(Assembly assembly)
    {
        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            var parts = resourceName.Split('.');
            // The extension is the text after the last dot, so "root.ca.der" gives "der"; the
            // match is case-sensitive, so "CER" is skipped.
            var ext = parts[^1];
            if (ext is not ("cer" or "der"))
                continue;
            // The resource stream is handed to ReadCert and is not disposed in this method.
            var certificate = X509CertificateSerializer.ReadCert(assembly.GetManifestResourceStream(resourceName));
            yield return certificate;
        }
    }
}
