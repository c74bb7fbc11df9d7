/*
 * Wraps a native byte buffer; ToArray asks for the length, then copies that many bytes from the
 * Bytes pointer with Marshal.Copy.
 */
using System.Runtime.InteropServices;

using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSData : NSObject
    {
        public NSData(ObjC.id id) : base(id) { }

        [ExternObjC]
        public nint Bytes() => default;
        [ExternObjC]
        public ulong Length() => default;

        public byte[] ToArray()
        {
            var result = new byte[Length()];
            // Returns before Bytes is called, so empty data never has its pointer read.
            if (result.Length == 0) return result;
            Marshal.Copy(Bytes(), result, 0, result.Length);
            return result;
        }
    }
}
