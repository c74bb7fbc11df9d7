/*
 * Base wrapper for image representations that holds only the object id NSBitmapImageRep builds on.
 */
using GalrozaOne.MacOs.Foundation;

namespace GalrozaOne.MacOs.Appkit
{
    public class NSImageRep : NSObject
    {
        public NSImageRep(ObjC.id id) : base(id) { }
    }
}
