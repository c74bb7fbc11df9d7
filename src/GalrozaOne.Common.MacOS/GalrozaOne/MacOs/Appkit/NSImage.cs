/*
 * Wraps an image for creation, sizing, drawing and TIFF export; a new image comes from Alloc
 * followed by InitWithSize on the object it returns, and DrawAtPoint takes its compositing
 * operation as a raw ulong. IsValid's bool passes through ExternObjC's sbyte-to-bool conversion.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;
namespace GalrozaOne.MacOs.Appkit
{
    public class NSImage : NSObject
    {
        public NSImage(ObjC.id id) : base(id) { }
        
        [ExternObjC]
        public bool IsValid() => default;
        [ExternObjC]
        public void SetSize(CGSize size) { }

        [ExternObjC]
        public NSData TIFFRepresentation() => default;
        [ExternObjC]
        public void LockFocus() { }
        [ExternObjC]
        public void UnlockFocus() { }

        [ExternObjC]
        public void DrawAtPoint(CGPoint point, CGRect fromRect, ulong operation, double fraction) { }
        [ExternObjC]
        public NSImage InitWithSize(CGSize size) => default;
        [ExternObjC]
        public static NSImage Alloc() => default;
    }
}
