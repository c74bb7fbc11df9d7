using GalrozaOne.IO.FS9;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.External
{
    /// <summary>
    /// This is what an external component returns
    /// </summary>
    [UsedImplicitly, DataContract(Name = "ExternalComponentBackupFiles")]
    public class ExternalComponentBackupFiles
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalComponentBackupFiles"/> class.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="baseDirectory">The base directory.</param>
        public ExternalComponentBackupFiles(string[] files, string baseDirectory = null)
        {
            // The array is stored as given, not copied, so later changes by the caller show
            // through.
            Files = files;
            // Null is the default, meaning no base directory is supplied for computing paths.
            BaseDirectory = baseDirectory;
        }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        [DataMember(Name = "Files")]
        public string[] Files { get; set; }

        /// <summary>
        /// Gets or sets the base directory that is used to compute paths
        /// </summary>
        /// <value>
        /// The base directory.
        /// </value>
        [DataMember(Name = "BaseDirectory")]
        public string BaseDirectory { get; set; }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <returns></returns>
        public IEnumerable<EntryPath> GetFiles(IFileSystem9 fileSystem)
            => Files.Select(p => fileSystem.SafeGetCorrectPathCase(EntryPath.FromCurrentPlatform(p)));
    }
}
