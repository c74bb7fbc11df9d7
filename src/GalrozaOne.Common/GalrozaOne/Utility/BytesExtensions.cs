using System;
using GalrozaOne.Security.Credentials;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Byte string extensions
    /// </summary>
    public static class BytesExtensions
    {
        /// <summary>
        /// Makes the specified b a <see cref="ProtectedString"/>.
        /// </summary>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public static ProtectedString ToProtectedString(this byte[] b)
        {
            // Wraps the array as given; whether ProtectedString copies or keeps it is decided by
            // its constructor.
            return new ProtectedString(b);
        }
    }
}
