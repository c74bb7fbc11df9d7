using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// File version
    /// </summary>
    [DataContract(Name = "FileVersion")]
    public class FileVersion
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [DataMember(Name = "Version", EmitDefaultValue = false)]
        public DateTime Version { get; set; }

        /// <summary>
        /// Gets or sets the version type.
        /// </summary>
        [DataMember(Name = "Type")]
        public FileVersionType Type { get; set; }
    }
}
