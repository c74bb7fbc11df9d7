/*
 * Wraps a bundle: MainBundle is sent to the class object and InitWithPath to an existing instance,
 * and ObjectForInfoDictionaryKey returns an untyped ObjC.id, not a wrapper.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSBundle : NSObject
    {
        public NSBundle(ObjC.id id) : base(id) { }

        [ExternObjC]
        public NSBundle InitWithPath(NSString path) => default;
        [ExternObjC]
        public static NSBundle MainBundle() => default;

        [ExternObjC]
        public ObjC.id ObjectForInfoDictionaryKey(NSString key) => default;

        [ExternObjC]
        public int MachOArchitecture() => default;
    }
}
