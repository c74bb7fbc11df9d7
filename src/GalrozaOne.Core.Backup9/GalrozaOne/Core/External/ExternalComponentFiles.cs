using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using JetBrains.Annotations;

namespace GalrozaOne.Core.External
{
    [UsedImplicitly]
    [DataContract(Name = nameof(ExternalComponentFiles))]
    public class ExternalComponentFiles
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalComponentFiles"/> class.
        /// </summary>
        /// <param name="files">The files.</param>
        public ExternalComponentFiles(string[] files)
        {
            // The array is kept by reference, so later changes by the caller show through.
            Files = files;
        }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <value>The files.</value>
        [DataMember(Name = nameof(Files))]
        public string[] Files { get; set; }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        public IEnumerable<EntryPath> GetFiles(IFileSystem9 fileSystem)
        {
            // Select is lazy, so each path is resolved against the file system only when
            // enumerated, and again on every enumeration; a null Files throws immediately.
            return Files.Select(f => fileSystem.SafeGetCorrectPathCase(EntryPath.FromCurrentPlatform(f)));
        }
    }
}
