/*
 * Plain value structs for sizes, points and rectangles, which ExternObjC substitutes into call
 * signatures for struct parameters.
 */
namespace GalrozaOne.MacOs.Foundation
{
    public struct CGSize
    {
        public double Width;
        public double Height;
    }

    public struct CGRect
    {
        public CGPoint Origin;
        public CGSize Size;
    }

    public struct CGPoint
    {
        public double X;
        public double Y;
    }
}
