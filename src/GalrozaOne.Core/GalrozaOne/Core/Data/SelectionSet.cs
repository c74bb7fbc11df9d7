using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Defines a selection set with its options
    /// </summary>
    [Description("Defines a selection set with its options")]
    [DataContract]
    public class SelectionSet
    {
        /// <summary>
        /// Unique ID
        /// </summary>
        [DataMember(Name = "ID", EmitDefaultValue = false)]
        [Description("Unique ID")]
        public string ID { get; set; }
        /// <summary>
        /// Display label
        /// </summary>
        [DataMember(Name = "Label", EmitDefaultValue = false)]
        [Description("Display label")]
        public string Label { get; set; }

        /// <summary>
        /// Display color
        /// </summary>
        [DataMember(Name = "Color", EmitDefaultValue = false)]
        [Description("Display color")]
        public string Color { get; set; }

        /// <summary>
        /// Selection set options
        /// </summary>
        [DataMember(Name = "Options", EmitDefaultValue = false)]
        [Description("Selection set options")]
        public SelectionSetOptions Options { get; set; }
    }
}
