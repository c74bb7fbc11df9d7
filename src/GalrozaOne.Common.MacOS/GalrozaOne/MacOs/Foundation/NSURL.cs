/*
 * Reads a URL object's absolute string, path and scheme, each as an NSString that converts
 * implicitly to string.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSURL : NSObject
    {
        public NSURL(ObjC.id id) : base(id) { }

        [ExternObjC]
        public NSString AbsoluteString() => default;

        [ExternObjC]
        public NSString Path() => default;

        [ExternObjC]
        public NSString Scheme() => default;
    }
}
