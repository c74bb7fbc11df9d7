using GalrozaOne.IO.FS9;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Option flags that the POSIX FS9 names and that GalrozaOne.Common's enums do not hold yet; their bits are
    /// above the ones those enums use. Once the enums hold them, these give way to the enum members.
    /// </summary>
    internal static class FS9OptionExtensions
    {
        extension(EntryCopyOptions)
        {
            /// <summary>An existing target is replaced.</summary>
            public static EntryCopyOptions Overwrite => (EntryCopyOptions)0x1000;

            /// <summary>An existing target is kept: the copy fails.</summary>
            public static EntryCopyOptions NoOverwrite => (EntryCopyOptions)0x2000;

            /// <summary>The copy goes on after an entry that fails.</summary>
            public static EntryCopyOptions ContinueOnException => (EntryCopyOptions)0x4000;
        }

        extension(DriveAttributes)
        {
            /// <summary>The drive is an optical disc.</summary>
            public static DriveAttributes IsCDRom => (DriveAttributes)0x100;
        }
    }
}
