using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// Change requested by client
    /// </summary>
    [DataContract(Name = "SelectionChange")]
    public sealed class SelectionChange
    {
        /// <summary>
        /// Gets or sets the changed path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        [DataMember(Name = "Path")]
        public EntryPath Path { get; set; }

        /// <summary>
        /// Gets or sets the include selection sets.
        /// </summary>
        /// <value>
        /// The include selection sets.
        /// </value>
        [DataMember(Name = "IncludeSelectionSets")]
        public string[] IncludeSelectionSets { get; set; }

        /// <summary>
        /// Gets or sets the exclude selection sets.
        /// </summary>
        /// <value>
        /// The exclude selection sets.
        /// </value>
        [DataMember(Name = "ExcludeSelectionSets")]
        public string[] ExcludeSelectionSets { get; set; }
    }
}
