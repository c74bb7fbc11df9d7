/*
 * Looks up a uniform type from a filename extension and reads its preferred MIME type, both as
 * NSString values.
 */
using GalrozaOne.MacOs.Aspect;
using GalrozaOne.MacOs.Foundation;

namespace GalrozaOne.MacOs.UniformTypeIdentifiers
{
    public class UTType : NSObject
    {
        public UTType(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static UTType TypeWithFilenameExtension(NSString extension) => default;

        [ExternObjC]
        public NSString PreferredMIMEType() => default;
    }
}
