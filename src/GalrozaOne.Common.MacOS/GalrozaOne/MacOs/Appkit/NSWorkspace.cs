/*
 * Fetches the shared workspace object and asks it for a file's icon; a C# string path converts
 * implicitly to NSString.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;
namespace GalrozaOne.MacOs.Appkit
{
    public class NSWorkspace : NSObject
    {
        public NSWorkspace(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSWorkspace SharedWorkspace() => default;
        [ExternObjC]
        public NSImage IconForFile(NSString path) => default;
    }
}
