using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Used selection set
    /// </summary>
    /// <seealso cref="SelectionSet" />
    [DataContract]
    public class UsedSelectionSet : SelectionSet
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is used.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is used; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool IsUsed { get; set; }
    }
}
