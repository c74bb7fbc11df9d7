// Stand-in for the SetupHelper classes of the DiscUtils.Containers and DiscUtils.FileSystems packages
// (not served by a package registry; DiscUtils.Core, .Streams, .Iso9660 and .Udf are): they register
// with DiscUtils.Core the disk formats and file systems that this build has, so that VolumeManager and
// FileSystemManager.DetectFileSystems find them.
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

        /// <summary>Registers the file systems that can be detected: ISO 9660 and UDF (served packages).</summary>
        public static void SetupFileSystems()
        {
            lock (typeof(SetupHelper))
            {
                if (_registered)
                    return;
                foreach (var assembly in new[] { typeof(DiscUtils.Iso9660.CDReader).Assembly, typeof(DiscUtils.Udf.UdfReader).Assembly })
                    DiscUtils.Setup.SetupHelper.RegisterAssembly(assembly);
                FileSystemManager.RegisterFileSystems(new OpticalFileSystemFactory());
                _registered = true;
            }
        }
    }

    /// <summary>
    /// Detects UDF and ISO 9660 volumes (UDF first: a UDF disc usually carries an ISO 9660 bridge too).
    /// </summary>
    internal sealed class OpticalFileSystemFactory : DiscUtils.Vfs.VfsFileSystemFactory
    {
        public override DiscUtils.FileSystemInfo[] Detect(Stream stream, VolumeInfo volumeInfo)
        {
            if (DiscUtils.Udf.UdfReader.Detect(stream))
                return new DiscUtils.FileSystemInfo[] { new OpticalFileSystemInfo("UDF", "OSTA Universal Disk Format", s => new DiscUtils.Udf.UdfReader(s)) };
            if (DiscUtils.Iso9660.CDReader.Detect(stream))
                return new DiscUtils.FileSystemInfo[] { new OpticalFileSystemInfo("ISO9660", "ISO 9660 (CD-ROM)", s => new DiscUtils.Iso9660.CDReader(s, true)) };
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
