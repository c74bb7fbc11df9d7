/*
 * Pairs an OID string with its value bytes, keeping the caller's array rather than a copy.
 */
namespace GalrozaOne.Security.Certificates;

public class CertificateExtension
{
    private readonly string _oid;
    private readonly byte[] _value;

    public CertificateExtension(string oid, byte[] value)
    {
        _oid = oid;
        _value = value;
    }

    public string Oid => _oid;
    public byte[] Value => _value;
}
