/*
 * Wraps the current thread object and reads its name as an NSString.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSThread : NSObject
    {
        public NSThread(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSThread CurrentThread() => default;

        [ExternObjC]
        public NSString Name() => default;
    }
}
