/*
 * Holds one level's local filter settings as a data contract: a flag that stops parent filters
 * from being inherited, plus optional inclusion and exclusion wildcard lists.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data
{
    /// <summary>
    /// Local filters
    /// </summary>
    [DataContract(Name = "Filters")]
    public class Filters
    {
        [Description("Overrides all parent filters (does not inherit from them)")]
        [DataMember(Name = "Clear", EmitDefaultValue = false)]
        public bool Clear { get; set; }

        /// <summary>
        /// Left out of serialized data when null, as are Exclusion when null and Clear when false.
        /// </summary>
        [Description("Where inclusion filters (wildcard format) are specified, everything else is excluded")]
        [DataMember(Name = "Inclusion", EmitDefaultValue = false)]
        public string[]? Inclusion { get; set; }

        [Description("Exclusion filters (wildcard format)")]
        [DataMember(Name = "Exclusion", EmitDefaultValue = false)]
        public string[]? Exclusion { get; set; }
    }
}
