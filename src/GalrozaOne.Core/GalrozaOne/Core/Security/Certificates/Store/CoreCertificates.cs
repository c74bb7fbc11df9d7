using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Utility;
using static GalrozaOne.Security.Certificates.X509CertificateUtility;

namespace GalrozaOne.Core.Security.Certificates.Store;

/// <summary>
/// Core Certificates
/// </summary>
public static class CoreCertificates
{
    /// <summary>
    /// Built lazily on first access to Store, and never reset afterwards. The ??= is not locked, so
    /// two threads racing on first use may each build a store; the last one assigned wins.
    /// </summary>
    private static CertificateStore? _store;
    /// <summary>
    /// The servers OU value (Organization Unit)
    /// </summary>
    public const string ServersOU = "Servers";
    /// <summary>
    /// The appliances OU value (Organization Unit)
    /// </summary>
    public const string AppliancesOU = "Appliances";

    /// <summary>
    /// The default domain
    /// </summary>
    public const string DefaultDomain = "vendor.example";

    /// <summary>
    /// Gets the store.
    /// </summary>
    /// <value>
    /// The store.
    /// </value>
    public static CertificateStore Store
        => _store ??= LoadStore();

    /// <summary>
    /// Reads the certificates embedded in this assembly, so the set of trusted certificates is
    /// fixed at build time and nothing on the machine can add to it.
    /// </summary>
    private static CertificateStore LoadStore()
    {
        var store = new CertificateStore();
        store.Load(typeof(CoreCertificates).Assembly);
        return store;
    }

    /// <summary>
    /// Each cache is filled on first read from Store and then kept for the life of the process.
    /// </summary>
    private static ImmutableArray<X509Certificate2>? _serverCertificates;
    private static ImmutableArray<X509Certificate2>? _setupCertificates;
    private static ImmutableArray<X509Certificate2>? _applianceCertificates;
    private static X509Certificate2? _dataKey;

    /// <summary>
    /// Gets the server certificates.
    /// </summary>
    /// <value>
    /// The server certificates.
    /// </value>
    public static ImmutableArray<X509Certificate2> Servers
        => _serverCertificates ??= GetServerCertificates();

    /// <summary>
    /// Selects every certificate whose subject has an OU equal to ServersOU. If none match, the
    /// result is an empty array rather than null, so Servers stays usable.
    /// </summary>
    private static ImmutableArray<X509Certificate2> GetServerCertificates()
        => ImmutableCollectionsMarshal.AsImmutableArray(Store.Certificates.Where(e => e.SubjectContains("OU", ServersOU)).ToArray());

    /// <summary>
    /// Gets the server setup certificates.
    /// </summary>
    /// <value>
    /// The server certificates.
    /// </value>
    public static ImmutableArray<X509Certificate2> Setup
        => _setupCertificates ??= GetSetupCertificates();

    /// <summary>
    /// A setup certificate must carry both OU values in its subject, "Setup" and "Backup"; a
    /// subject with only one of them is left out.
    /// </summary>
    private static ImmutableArray<X509Certificate2> GetSetupCertificates()
        => ImmutableCollectionsMarshal.AsImmutableArray(Store.Certificates.Where(e => e.SubjectContains("OU", "Setup") && e.SubjectContains("OU", "Backup")).ToArray());

    /// <summary>
    /// Gets the appliance certificates.
    /// </summary>
    /// <value>
    /// The appliance certificates.
    /// </value>
    public static ImmutableArray<X509Certificate2> Appliances
        => _applianceCertificates ??= GetApplianceCertificates();

    /// <summary>
    /// Uses the same OU test as the server list but with AppliancesOU. A certificate whose subject
    /// has both OUs appears in both lists.
    /// </summary>
    private static ImmutableArray<X509Certificate2> GetApplianceCertificates()
        => ImmutableCollectionsMarshal.AsImmutableArray(Store.Certificates.Where(e => e.SubjectContains("OU", AppliancesOU)).ToArray());

    /// <summary>
    /// Gets the data key.
    /// </summary>
    /// <value>
    /// The data key.
    /// </value>
    public static X509Certificate2 DataKey
        => _dataKey ??= Store.Certificates.Single(e => e.SubjectContains("CN", "Data Key"));

    /// <summary>
    /// True when certificate was issued from any server certificate. With no server certificates, Any returns
    /// false, so nothing is recognised.
    /// </summary>
    private static bool IsServerCertificate(this X509Certificate2 certificate)
        => Servers.Any(s => certificate.IsIssuedFrom(s));

    /// <summary>
    /// Determines whether [is server certificate].
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>
    ///   <c>true</c> if [is server certificate] [the specified certificate]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsServerCertificate(this PublicKeyCertificate certificate)
        => Servers.Any(e => certificate.IsIssuedFrom(e.AsPublicKeyCertificate()));

    /// <summary>
    /// Same test as the server check, but run against the appliance certificates.
    /// </summary>
    private static bool IsApplianceCertificate(this X509Certificate2 certificate)
        => Appliances.Any(a => certificate.IsIssuedFrom(a));

    /// <summary>
    /// Determines whether [is appliance certificate] [the specified certificate].
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>
    ///   <c>true</c> if [is appliance certificate] [the specified certificate]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsApplianceCertificate(this PublicKeyCertificate certificate)
        => Appliances.Any(e => certificate.IsIssuedFrom(e.AsPublicKeyCertificate()));

    /// <summary>
    /// Determines whether [is server or appliance certificate] [the specified certificate].
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>
    ///   <c>true</c> if [is server or appliance certificate] [the specified certificate]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsServerOrApplianceCertificate(this X509Certificate2 certificate)
        => certificate.IsServerCertificate() || certificate.IsApplianceCertificate();

    /// <summary>
    /// Determines whether [is server or appliance certificate] [the specified certificate].
    /// </summary>
    /// <param name="certificate">The certificate.</param>
    /// <returns>
    ///   <c>true</c> if [is server or appliance certificate] [the specified certificate]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsServerOrApplianceCertificate(this PublicKeyCertificate certificate)
        => certificate.IsServerCertificate() || certificate.IsApplianceCertificate();
}
