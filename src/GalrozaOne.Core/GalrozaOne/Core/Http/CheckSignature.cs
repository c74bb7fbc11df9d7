using GalrozaOne.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Signature checking callback.
    /// </summary>
    /// <param name="saltedContentSHA1">The salted content hash.</param>
    /// <param name="signature">The signature.</param>
    /// <param name="certificateFingerprint">Certificate fingerprint</param>
    /// <param name="certificate">The certificate.</param>
    /// <returns></returns>
    public delegate bool CheckSignature(byte[] saltedContentSHA1, byte[] signature, byte[] certificateFingerprint, X509Certificate2 certificate);
}
