using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace GalrozaOne.Http;

public partial class HttpRequest
{
    /// <summary>
    /// Provides AWS signature support.
    /// </summary>
    public string AWSStringToSign => string.Format("{0}\n{1}\n{2}\n{3}\n{4}{5}",
        Method,
        this["Content-MD5"],
        this["Content-Type"],
        this["Date"], CanonicalizedAmzHeadersString, CanonicalizedResource);

    /// <summary>
    /// Converts CanonicalizedAmzHeaders to string with \n after each header
    /// </summary>
    private string CanonicalizedAmzHeadersString
        => string.Join("", CanonicalizedAmzHeaders.Select(x => x + "\n"));

    /// <summary>
    /// Gets the canonicalized amazon headers.
    /// </summary>
    public string[] CanonicalizedAmzHeaders => Array.Empty<string>();

    /// <summary>
    /// Gets the canonicalized resource.
    /// </summary>
    /// <returns>Path and query</returns>
    public string CanonicalizedResource
    {
        get
        {
            // The path comes unescaped from AbsolutePathAndQuery with the query removed, so the
            // resource excludes any query string.
            var path = AbsolutePath;
            // A relative URI such as "a/b" has no leading slash; the signature needs "/a/b".
            if (path.StartsWith("/"))
                return path;
            return @"/" + path;
        }
    }

    /// <summary>
    /// The signature computed from <see cref="AWSStringToSign"/>.
    /// </summary>
    /// <param name="yourSecretAccessKeyID">The your secret access key identifier.</param>
    /// <returns>String version of the signature.</returns>
    public string GetAWSSignature(IReadOnlyCollection<byte> yourSecretAccessKeyID)
    {
        // The key is copied to an array because HMACSHA1 takes a byte array; an empty key is
        // accepted and yields a signature over an empty key.
        using (var hmacsha1 = new HMACSHA1(yourSecretAccessKeyID.ToArray()))
        {
            var data = AWSStringToSign;
            // The string to sign is hashed as UTF-8, so non-ASCII header values or paths sign
            // their UTF-8 bytes; the Base64 result of a 20-byte SHA-1 MAC is always 28 characters.
            var dataBuffer = Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(hmacsha1.ComputeHash(dataBuffer));
        }
    }

    /// <summary>
    /// Gets the awsauthorization.
    /// </summary>
    /// <param name="awsAccessKeyID">The awsaccess key identifier.</param>
    /// <param name="yourSecretAccessKeyID">The your secret access key identifier.</param>
    public string GetAWSAuthorization(string awsAccessKeyID, byte[] yourSecretAccessKeyID) =>
        @"AWS " + awsAccessKeyID + @":" + GetAWSSignature(yourSecretAccessKeyID);

    /// <summary>
    /// Gets the awsauthorization.
    /// </summary>
    /// <param name="awsAccessKeyID">The awsaccess key identifier.</param>
    /// <param name="yourSecretAccessKeyID">The your secret access key identifier.</param>
    public string GetAWSAuthorization(string awsAccessKeyID, string yourSecretAccessKeyID) =>
        GetAWSAuthorization(awsAccessKeyID, Encoding.UTF8.GetBytes(yourSecretAccessKeyID));
}
