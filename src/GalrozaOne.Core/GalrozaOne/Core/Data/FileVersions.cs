using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// File version
    /// </summary>
    [DataContract]
    public class FileVersion
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember(Name = nameof(Version), EmitDefaultValue = false)]
        public DateTime Version { get;set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = nameof(Type))]
        public FileVersionType Type { get;set; }
    }

    /// <summary>
    /// File version with its sizes; derives from FileVersion, so Version and Type are serialized
    /// alongside these members.
    /// </summary>
    [DataContract]
    public class FileVersionDetails : FileVersion
    {
        /// <summary>
        /// Null means no length and is left out of the payload, but a length of zero is still
        /// written.
        /// </summary>
        [DataMember(Name = nameof(Length), EmitDefaultValue = false)]
        public long? Length { get; set; }

        /// <summary>
        /// False is omitted on the wire, so a missing member reads back as an exact length.
        /// </summary>
        [DataMember(Name = nameof(IsLengthEstimated), EmitDefaultValue = false)]
        public bool IsLengthEstimated { get; set; }

        /// <summary>
        /// As with Length, only null is omitted; zero is written.
        /// </summary>
        [DataMember(Name = nameof(MainForkLength), EmitDefaultValue = false)]
        public long? MainForkLength { get; set; }

        [DataMember(Name = nameof(IsMainForkLengthEstimated), EmitDefaultValue = false)]
        public bool IsMainForkLengthEstimated { get; set; }

        /// <summary>
        /// False is omitted, so readers must treat an absent member as false.
        /// </summary>
        [DataMember(Name = nameof(IsMainForkClear), EmitDefaultValue = false)]
        public bool IsMainForkClear { get; set; }
    }
}
