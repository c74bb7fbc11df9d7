/*
 * Interpolation levels for NSGraphicsContext.SetImageInterpolation; Medium is 4, numbered after
 * High.
 */
namespace GalrozaOne.MacOs.Appkit
{
    public enum NSImageInterpolation : ulong
    {
        NSImageInterpolationDefault = 0,
        NSImageInterpolationNone = 1,
        NSImageInterpolationLow = 2,
        NSImageInterpolationHigh = 3,
        NSImageInterpolationMedium = 4
    }
}
