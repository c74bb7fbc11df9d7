using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// CDP settings
    /// </summary>
    [System.ComponentModel.Description("CDP settings")]
    [DataContract]
    public class CDPSettings
    {
        /// <summary>
        /// The delay before save
        /// </summary>
        private int _delayBeforeSave;

        /// <summary>
        /// Whether delay before save is read-only
        /// </summary>
        private bool _isDelayBeforeSaveReadOnly;

        /// <summary>
        /// The maximum save size
        /// </summary>
        private long? _maximumSaveSize;

        /// <summary>
        /// Whether maximum save is read-only
        /// </summary>
        private bool _isMaximumSaveSizeReadOnly;


        /// <summary>
        /// Gets/sets the delay before file's queue is saved, in seconds
        /// </summary>
        [System.ComponentModel.Description("Delay after modification before file is saved, in seconds")]
        [DataMember(Name = "DelayBeforeSave")]
        public int DelayBeforeSave { get => _delayBeforeSave; set => _delayBeforeSave = value; }

        /// <summary>
        /// Gets/sets whether delay before save is read-only (that is, set by an internal configuration file)
        /// </summary>
        [DataMember(Name = "IsDelayBeforeSaveReadOnly", EmitDefaultValue = false)]
        public bool IsDelayBeforeSaveReadOnly { get => _isDelayBeforeSaveReadOnly; set => _isDelayBeforeSaveReadOnly = value; }

        /// <summary>
        /// The maximum save size, above which the file is ignored by CDP
        /// </summary>
        [System.ComponentModel.Description("Maximum file save size above which the file is ignored by CDP")]
        [DataMember(Name = "MaximumSaveSize")]
        public long? MaximumSaveSize { get => _maximumSaveSize; set => _maximumSaveSize = value; }

        /// <summary>
        /// Gets/sets whether maximum save size is read-only (that is, set by an internal configuration file)
        /// </summary>
        [DataMember(Name = "IsMaximumSaveSizeReadOnly", EmitDefaultValue = false)]
        public bool IsMaximumSaveSizeReadOnly { get => _isMaximumSaveSizeReadOnly; set => _isMaximumSaveSizeReadOnly = value; }
    }
}
