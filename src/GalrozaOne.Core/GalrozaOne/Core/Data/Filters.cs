using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// File filter
    /// </summary>
    [DataContract]
    public class Filters
    {
        /// <summary>
        /// Gets or sets a value indicating whether to clear the filters.
        /// </summary>
        /// <value>
        /// <c>true</c> if you want to override all filters; otherwise, <c>false</c>.
        /// </value>
        [Description("Overrides all parent filters (does not inherit from them)")]
        [DataMember(Name = nameof(Clear), EmitDefaultValue = false)]
        public bool Clear { get; set; }

        /// <summary>
        /// Gets or sets inclusion filters.
        /// </summary>
        /// <value>
        /// The inclusions.
        /// </value>
        [Description("Where inclusion filters (wildcard format) are specified, everything else is excluded")]
        [DataMember(Name = nameof(Inclusion), EmitDefaultValue = false)]
        public string[] Inclusion { get; set; }

        /// <summary>
        /// Gets or sets exclusion filters.
        /// </summary>
        /// <value>
        /// The exclusions.
        /// </value>
        [Description("Exclusion filters (wildcard format)")]
        [DataMember(Name = nameof(Exclusion), EmitDefaultValue = false)]
        public string[] Exclusion { get; set; }
    }
}
