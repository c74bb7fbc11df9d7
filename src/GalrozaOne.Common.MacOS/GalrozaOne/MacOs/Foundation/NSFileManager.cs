/*
 * Wraps the file manager: DefaultManager is sent to the class object, or Alloc followed by Init
 * yields another instance; it resolves a user's home directory URL and a path's display name.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSFileManager : NSObject
    {
        public NSFileManager(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSFileManager DefaultManager() => default;

        [ExternObjC]
        public NSURL HomeDirectoryForUser(NSString userName) => default;

        [ExternObjC]
        public NSString DisplayNameAtPath(NSString path) => default;

        [ExternObjC]
        public NSFileManager Init() => default;

        [ExternObjC]
        public static NSFileManager Alloc() => default;
    }
}
