/*
 * Queries process and OS details from the object ProcessInfo returns: version string and struct,
 * processor count, physical memory and process name. The struct result takes ExternObjC's
 * struct-return signature path.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSProcessInfo : NSObject
    {
        public NSProcessInfo(ObjC.id id) : base(id) { }

        [ExternObjC]
        public static NSProcessInfo ProcessInfo() => default;

        [ExternObjC]
        public NSString OperatingSystemVersionString() => default;

        [ExternObjC]
        public NSOperatingSystemVersion OperatingSystemVersion() => default;

        [ExternObjC]
        public ulong ProcessorCount() => default;

        [ExternObjC]
        public ulong PhysicalMemory() => default;

        [ExternObjC]
        public NSString ProcessName() => default;
    }
}
