/*
 * Output formats for NSBitmapImageRep.RepresentationUsingType, stored as ulong values that
 * ExternObjC passes on to the Objective-C call.
 */
namespace GalrozaOne.MacOs.Appkit
{
    public enum NSBitmapImageFileType : ulong
    {
        NSBitmapImageFileTypeTIFF = 0,
        NSBitmapImageFileTypeBMP = 1,
        NSBitmapImageFileTypeGIF = 2,
        NSBitmapImageFileTypeJPEG = 3,
        NSBitmapImageFileTypePNG = 4,
        NSBitmapImageFileTypeJPEG2000 = 5
    }
}
