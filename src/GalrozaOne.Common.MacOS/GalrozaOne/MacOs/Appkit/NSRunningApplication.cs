/*
 * Wraps the running-application object: CurrentApplication is sent to the class object, and
 * ExecutableArchitecture returns its result as a long.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;
namespace GalrozaOne.MacOs.Appkit
{
    public class NSRunningApplication : NSObject
    {
        public NSRunningApplication(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSRunningApplication CurrentApplication() => default;
        [ExternObjC]
        public long ExecutableArchitecture() => default;
    }
}
