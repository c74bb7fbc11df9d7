using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using GalrozaOne.Aspect;

namespace GalrozaOne.Security
{
    /// <summary>
    /// This class provides an enumeration of the characters in a <see cref="SecureString"/> instance.
    /// </summary>
    [LightDispose]
    public class SecureStringReader : IAutoDisposable, IDisposable, IEnumerable<char>
    {
        /// <summary>
        /// Gets the exposed character array.
        /// </summary>
        /// <value>The exposed string.</value>
        public char[] ExposedString { get; }

        /// <summary>
        /// Gets the char at the specified index.
        /// </summary>
        /// <value>The <see cref="char"/>.</value>
        /// <param name="index">The index.</param>
        /// <returns>character at index position</returns>
        public char this[int index] => ExposedString[index];

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureStringReader"/> class.
        /// </summary>
        /// <param name="secureString">The secure string.</param>
        public SecureStringReader(SecureString secureString)
        {
            // Starting at zero lets the finally block tell whether the BSTR was ever allocated.
            var bstr = IntPtr.Zero;
            try
            {
                // The BSTR is an unmanaged copy of the secret; it is zeroed and freed in the
                // finally block on every path.
                bstr = Marshal.SecureStringToBSTR(secureString);
                // The array is sized from the secure string length, one char per UTF-16 code unit.
                ExposedString = new char[secureString.Length];
                for (var i = 0; i < secureString.Length; i++)
                {
                    // Each UTF-16 code unit takes two bytes, so character i is read at byte offset
                    // i * 2.
                    var pos = i * 2;
                    ExposedString[i] = (char)Marshal.ReadInt16(bstr, pos);
                }
            }
            finally
            {
                // If SecureStringToBSTR threw, nothing was allocated and there is nothing to free.
                if (bstr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr);
            }
        }

        /// <summary>
        /// Performs custom dispose (overwriting the exposed characters).
        /// </summary>
        /// <param name="zeroMemory">Zero memory while disposing (preferred). Required only when finalizing.</param>
        void IAutoDisposable.LightDispose(bool zeroMemory)
        {
            // not very efficient but not in a hot code path
            for (var i = 0; i < ExposedString.Length; i++)
                ExposedString[i] = (char)RandomGenerator.GenerateInt(0xFFFF);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<char> GetEnumerator() => ExposedString.Cast<char>().GetEnumerator();

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Disposal is routed through the LightDispose surrogate, which in turn calls LightDispose
        /// to overwrite the exposed characters with random values.
        /// </summary>
        public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
