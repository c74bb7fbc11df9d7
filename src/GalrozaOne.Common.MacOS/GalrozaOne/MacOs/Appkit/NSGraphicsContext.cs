/*
 * Wraps a graphics context: CurrentContext fetches one from the class object, and
 * SetImageInterpolation passes one of the NSImageInterpolation values to it.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;
namespace GalrozaOne.MacOs.Appkit
{
    public class NSGraphicsContext : NSObject
    {
        public NSGraphicsContext(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSGraphicsContext CurrentContext() => default;

        [ExternObjC]
        public NSGraphicsContext SetImageInterpolation(NSImageInterpolation imageInterpolation) => default;
    }
}
