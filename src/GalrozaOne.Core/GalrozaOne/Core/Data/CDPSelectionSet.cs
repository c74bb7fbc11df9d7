using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// A selection set
    /// </summary>
    [DataContract]
    public class CDPSelectionSet
    {
        /// <summary>
        /// The associated selection set ID
        /// </summary>
        private string _selectionSetId;

        /// <summary>
        /// Whether the file is selected for CDP
        /// </summary>
        private bool _cdp;

        /// <summary>
        /// Whether the CDP value is read-only, that is, containing policy flags are containing folder CDP policy
        /// </summary>
        private bool _isCDPReadOnly;

        /// <summary>
        /// Gets/sets the associated selection set ID
        /// </summary>
        [System.ComponentModel.Description("The selection set ID")]
        [DataMember(Name = "SelectionSetID")]
        public string SelectionSetID { get => _selectionSetId; set => _selectionSetId = value; }

        /// <summary>
        /// Gets/sets whether the file is selected for CDP
        /// </summary>
        [System.ComponentModel.Description("Indicates whether CDP is enabled for this selection set")]
        [DataMember(Name = "CDP")]
        public bool CDP { get => _cdp; set => _cdp = value; }

        /// <summary>
        /// Gets/sets whether the CDP value is read-only, that is, containing policy flags are containing folder CDP policy
        /// </summary>
        [DataMember(Name = "IsCDPReadOnly", EmitDefaultValue = false)]
        public bool IsCDPReadOnly { get => _isCDPReadOnly; set => _isCDPReadOnly = value; }
    }
}
