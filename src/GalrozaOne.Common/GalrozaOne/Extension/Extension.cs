using System;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Extension
{
    /// <summary>
    /// Extension object (file system entry)
    /// </summary>
    public class Extension
    {
        private readonly string name;
        private readonly string @interface;
        private readonly EntryPath executablePath;
        /// <summary>
        /// Null when the caller omits the version; the constructor stores it unchanged.
        /// </summary>
        private readonly Version version;
        private readonly string codePage;
        /// <summary>
        /// Kept internal through GetDirectory rather than exposed as a public property.
        /// </summary>
        private readonly EntryPath directory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Extension"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="interface">The interface.</param>
        /// <param name="executablePath">The executable path.</param>
        /// <param name="codePage">The code page.</param>
        /// <param name="directory">Where extension is located</param>
        /// <param name="version">The version.</param>
        public Extension(string name, string @interface, EntryPath executablePath, string codePage, EntryPath directory, Version version = null)
        {
            // Values are stored as given with no checks, so null arguments reach the getters as
            // null.
            this.name = name;
            this.@interface = @interface;
            this.executablePath = executablePath;
            this.codePage = codePage;
            // Stored separately from executablePath; nothing here checks that the executable lies
            // inside this directory.
            this.directory = directory;
            this.version = version;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => name;
        /// <summary>
        /// Gets the interface.
        /// </summary>
        public string Interface => @interface;
        /// <summary>
        /// Gets the executable path.
        /// </summary>
        public EntryPath ExecutablePath => executablePath;
        /// <summary>
        /// Gets the version.
        /// </summary>
        public Version Version => version;
        /// <summary>
        /// Gets the code page.
        /// </summary>
        public string CodePage => codePage;
        /// <summary>
        /// Where extension is located
        /// </summary>
        internal EntryPath GetDirectory() => directory;
    }
}
