/*
 * Wraps a public key certificate as a .NET identity that always reports itself as authenticated.
 * The authentication type comes from the certificate's OU subject values. The name is the
 * qualified server account name built from the certificate's extensions.
 */
using GalrozaOne.Core.Security.Certificates;
using GalrozaOne.Security.Cryptography.Certificate;
using GalrozaOne.Utility;
using System.Security.Principal;

namespace GalrozaOne.Core.Security;

/// <summary>
/// A certificate identity is an abstract identify where the account name is derived from *server* part of the certificate
/// </summary>
public class CertificateIdentity : IIdentity
{
    public const string ServerAuthenticationType = "AWS/Server";
    public const string AppliancesAuthenticationType = "AWS/OnBox";
    public const string DefaultAuthenticationType = "AWS";
    private readonly string _authenticationType;
    private readonly string _name;
    private readonly PublicKeyCertificate _certificate;

    public CertificateIdentity(PublicKeyCertificate certificate)
    {
        _certificate = certificate;
        // Servers is checked before Appliances, so a subject matching both gets the server type,
        // and one matching neither gets the default.
        if (certificate.SubjectContains("OU", "Servers"))
            _authenticationType = ServerAuthenticationType;
        else if (certificate.SubjectContains("OU", "Appliances"))
            _authenticationType = AppliancesAuthenticationType;
        else
            _authenticationType = DefaultAuthenticationType;
        // The name is computed once here and stays fixed for the life of the identity.
        _name = certificate.GetServerAccountName().QualifiedName;
    }

    public string AuthenticationType => _authenticationType;

    public bool IsAuthenticated => true;

    public string Name => _name;

    public PublicKeyCertificate Certificate => _certificate;
}
