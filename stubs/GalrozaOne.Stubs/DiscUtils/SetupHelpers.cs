// Stand-in for the SetupHelper classes of the DiscUtils.Containers and DiscUtils.FileSystems packages
// (not served by a package registry; LTRData.DiscUtils.Core, .Streams, .Iso9660, .Fat and .Ntfs are): they
// register with DiscUtils.Core the disk formats and file systems that this build has, so that VolumeManager
// and FileSystemManager.DetectFileSystems find them. UDF is not among them: the one served UDF reader
// (LTRData.DiscUtils.Udf 1.0.89) needs a newer Core, on which the served FAT and NTFS readers do not load.
using System.Reflection;

namespace DiscUtils.Containers
{
    public static class SetupHelper
    {
        /// <summary>Registers the disk container formats (the served DiscUtils.Core ones, and VHDX from these stand-ins).</summary>
        public static void SetupContainers()
        {
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(VirtualDisk).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhdx.Disk).Assembly);
        }
    }
}

namespace DiscUtils.FileSystems
{
    public static class SetupHelper
    {
        private static bool _registered;

        /// <summary>Registers the file systems that can be detected: FAT, NTFS and ISO 9660 (served packages).</summary>
        public static void SetupFileSystems()
        {
            lock (typeof(SetupHelper))
            {
                if (_registered)
                    return;
                foreach (var assembly in new[] { typeof(DiscUtils.Fat.FatFileSystem).Assembly, typeof(DiscUtils.Ntfs.NtfsFileSystem).Assembly })
                    DiscUtils.Setup.SetupHelper.RegisterAssembly(assembly);
                FileSystemManager.RegisterFileSystems(new OpticalFileSystemFactory());
                _registered = true;
            }
        }
    }

    /// <summary>
    /// Detects ISO 9660 volumes (the ISO 9660 package has no detector of its own); file names come without their
    /// version suffix (";1").
    /// </summary>
    internal sealed class OpticalFileSystemFactory : DiscUtils.Vfs.VfsFileSystemFactory
    {
        public override DiscUtils.FileSystemInfo[] Detect(Stream stream, VolumeInfo volumeInfo)
        {
            if (DiscUtils.Iso9660.CDReader.Detect(stream))
                return new DiscUtils.FileSystemInfo[] { new OpticalFileSystemInfo("ISO9660", "ISO 9660 (CD-ROM)", s => new DiscUtils.Iso9660.CDReader(s, true, hideVersions: true)) };
            return Array.Empty<DiscUtils.FileSystemInfo>();
        }
    }

    internal sealed class OpticalFileSystemInfo(string name, string description, Func<Stream, DiscFileSystem> open) : DiscUtils.FileSystemInfo
    {
        public override string Name => name;
        public override string Description => description;
        public override DiscFileSystem Open(VolumeInfo volume, FileSystemParameters parameters) => open(volume.Open());
        public override DiscFileSystem Open(Stream stream, FileSystemParameters parameters) => open(stream);
    }
}
