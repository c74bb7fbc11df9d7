/*
 * Three-part version struct that NSProcessInfo.OperatingSystemVersion returns by value.
 */
namespace GalrozaOne.MacOs.Foundation
{
    public struct NSOperatingSystemVersion
    {
        public long MajorVersion;
        public long MinorVersion;
        public long PatchVersion;
    }
}
