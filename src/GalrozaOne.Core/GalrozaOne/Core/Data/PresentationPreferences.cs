using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// User preferences 
    /// </summary>
    [DataContract]
    public class PresentationPreferences
    {
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>
        /// The culture.
        /// </value>
        [DataMember(Name = nameof(CultureName))]
        public string CultureName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is culture name readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is culture name readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = nameof(IsCultureNameReadonly), EmitDefaultValue = false)]
        public bool IsCultureNameReadonly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating a way to print the length.
        /// </summary>
        /// <value>
        /// The binary prefixes.
        /// </value>
        [DataMember(Name = nameof(DisplayBinaryPrefixes))]
        public bool DisplayBinaryPrefixes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is binary prefixes readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is binary prefixes readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = nameof(IsDisplayBinaryPrefixesReadonly), EmitDefaultValue = false)]
        public bool IsDisplayBinaryPrefixesReadonly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether utc times should be displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [display utc times]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = nameof(DisplayUtcTimes))]
        public bool DisplayUtcTimes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is utc times readonly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is utc times readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = nameof(IsDisplayUtcTimesReadonly), EmitDefaultValue = false)]
        public bool IsDisplayUtcTimesReadonly { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [show v9 accounts].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show v9 accounts]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = nameof(ShowV9Accounts))]
        public bool ShowV9Accounts { get; set; }
    }
}
