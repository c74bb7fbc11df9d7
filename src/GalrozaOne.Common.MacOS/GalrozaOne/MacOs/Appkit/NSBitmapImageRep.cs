/*
 * Wraps a bitmap image representation: ImageRepWithData builds one from NSData, and
 * RepresentationUsingType encodes it back into NSData in an NSBitmapImageFileType format.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;
namespace GalrozaOne.MacOs.Appkit
{
    public class NSBitmapImageRep : NSImageRep
    {
        public NSBitmapImageRep(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSBitmapImageRep ImageRepWithData(NSData bitmapData) => default;

        [ExternObjC]
        public NSData RepresentationUsingType(NSBitmapImageFileType usingType, ObjC.id properties) => default;
    }
}
