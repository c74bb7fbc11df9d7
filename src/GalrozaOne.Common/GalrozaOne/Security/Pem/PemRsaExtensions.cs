using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Serialization.Pem;

namespace GalrozaOne.Security.Pem;

/// <summary>
/// RSA keys to and from PEM data (the UTF-8 bytes of the PEM text).
/// </summary>
public static class PemRsaExtensions
{
    /// <summary>
    /// Gets the key as PEM data of the given kind ("PUBLIC KEY", "PRIVATE KEY", "RSA PUBLIC KEY", "RSA PRIVATE KEY").
    /// </summary>
    public static byte[] GetPemData(this PemSerializer pemSerializer, RSA rsa, PemPartType partType)
    {
        var (marker, content) = partType switch
        {
            PemPartType.PublicKey => ("PUBLIC KEY", rsa.ExportSubjectPublicKeyInfo()),
            PemPartType.RsaPublicKey => ("RSA PUBLIC KEY", rsa.ExportRSAPublicKey()),
            PemPartType.PrivateKey => ("PRIVATE KEY", rsa.ExportPkcs8PrivateKey()),
            PemPartType.RsaPrivateKey => ("RSA PRIVATE KEY", rsa.ExportRSAPrivateKey()),
            _ => throw new ArgumentOutOfRangeException(nameof(partType), partType, "Not an RSA key kind"),
        };
        using var writer = new StringWriter();
        pemSerializer.Write(writer, marker, content);
        return Encoding.UTF8.GetBytes(writer.ToString());
    }

    /// <summary>
    /// Loads an RSA key from PEM data, or from the raw (DER) key of the given kind; null when the data holds no such key.
    /// </summary>
    public static RSA? TryLoadRSA(this PemSerializer pemSerializer, PemPartType partType, byte[]? data)
    {
        if (data == null || data.Length == 0)
            return null;
        var rsa = RSA.Create();
        try
        {
            var text = Encoding.UTF8.GetString(data);
            if (text.Contains("-----BEGIN", StringComparison.Ordinal))
                rsa.ImportFromPem(text);
            else
                switch (partType)
                {
                    case PemPartType.PublicKey:
                        rsa.ImportSubjectPublicKeyInfo(data, out _);
                        break;
                    case PemPartType.RsaPublicKey:
                        rsa.ImportRSAPublicKey(data, out _);
                        break;
                    case PemPartType.RsaPrivateKey:
                        rsa.ImportRSAPrivateKey(data, out _);
                        break;
                    default:
                        rsa.ImportPkcs8PrivateKey(data, out _);
                        break;
                }
            return rsa;
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            rsa.Dispose();
            return null;
        }
    }
}
