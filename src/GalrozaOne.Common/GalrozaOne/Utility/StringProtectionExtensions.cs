using System.Collections.Generic;
using System.Security;
using System.Text;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Extensions that are globally available
    /// </summary>
    public static partial class StringProtectionExtensions
    {
        /// <summary>
        /// Reads data from a Base32 string, which is then unprotected:
        ///  - stored into a SecureString
        ///  - the provided byte array is zeroed out
        /// </summary>
        /// <param name="base32ProtectedData">The Base32 protected data.</param>
        /// <param name="productID">The product identifier.</param>
        /// <returns></returns>
        public static SecureString UnprotectBase32ToSecureString(this string base32ProtectedData, string? productID = null)
        {
            // A null input yields null rather than throwing, so callers must check the result.
            if (base32ProtectedData == null)
                return null;
            // Base32 decoding and unprotecting are chained, so a null from either step comes back
            // as a null SecureString.
            return Unprotect(Base32.Decode(base32ProtectedData), productID);
        }

        /// <summary>
        /// Reads data from a Base32 string, which is then unprotected and returns as <see cref="SecureBytes"/>
        /// </summary>
        /// <param name="base32ProtectedData">The Base32 protected data.</param>
        /// <param name="productID">The product identifier.</param>
        /// <returns></returns>
        public static SecureBytes UnprotectBase32ToSecureBytes(this string base32ProtectedData, string? productID = null)
        {
            if (base32ProtectedData == null)
                return null;
            // Decode may return null for input it cannot read; that is passed on as null instead
            // of an exception.
            var bytes = Base32.Decode(base32ProtectedData);
            if (bytes == null)
                return null;
            // No data key is given here, unlike Unprotect, so only the product identifier takes
            // part in unprotecting.
            var unprotectedBlock = Security.UnprotectedBlock.FromProtected(bytes, productID, null);
            if (unprotectedBlock == null)
                return null;
            return new SecureBytes(unprotectedBlock.Block);
        }

        /// <summary>
        /// Unprotects the byte array into a protected SecureString.
        /// </summary>
        /// <param name="protectedData">The protected data.</param>
        /// <param name="productID">The product identifier.</param>
        /// <returns>Unprotected SecureString; null if data was not correct.</returns>
        public static SecureString? Unprotect(this byte[] protectedData, string? productID = null, IO.Security.Key.EncryptionKeyspan? dataKey = null)
        {
            if (protectedData == null)
                return null;
            // The using block disposes the unprotected block once its text has been copied out, so
            // the plain bytes do not outlive this call.
            using (var unprotectedBlock = Security.UnprotectedBlock.FromProtected(protectedData, productID, dataKey))
            {
                if (unprotectedBlock == null)
                    return null;
                // Characters are collected one at a time so that everything from the first zero
                // character on is left out.
                var characters = new List<char>();
                var text = Encoding.UTF8.GetString(unprotectedBlock.Block);
                for (int i = 0; i < text.Length; i++)
                {
                    var c = text[i];
                    // guess imposing that character will NEVER be zero seems reasonable
                    if (c == (char)0)
                        break;
                    characters.Add(c);
                }
                return new string(characters.ToArray()).ToSecureString();
            }
        }

        /// <summary>
        /// Makes the specified s a <see cref="ProtectedString"/>.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static ProtectedString ToProtectedString(this string s)
        {
            return new ProtectedString(s);
        }
    }
}
