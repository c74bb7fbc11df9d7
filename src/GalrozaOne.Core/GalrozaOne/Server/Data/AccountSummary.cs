using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Describes account summary
    /// </summary>
    [DataContract]
    public class AccountSummary
    {
        /// <summary>
        /// Account full name
        /// </summary>
        [DataMember(Name = "Name")]
        [Description("Account full name")]
        public string QualifiedName { get; set; }
        /// <summary>
        /// Gets or sets the disabled by.
        /// </summary>
        /// <value>
        /// The disabled by.
        /// </value>
        [DataMember(Name = "DisabledBy", EmitDefaultValue = false)]
        public string[] DisabledBy { get; set; }
        /// <summary>
        /// Gets or sets the deleted by.
        /// </summary>
        /// <value>
        /// The deleted by.
        /// </value>
        [DataMember(Name = "DeletedBy", EmitDefaultValue = false)]
        public string[] DeletedBy { get; set; }
    }
}
