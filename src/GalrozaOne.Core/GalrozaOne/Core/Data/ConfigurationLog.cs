using System.Runtime.Serialization;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Log settings
    /// </summary>
    [System.ComponentModel.Description("Log settings")]
    [DataContract]
    public class ConfigurationLog
    {
        /// <summary>
        /// The log enable
        /// </summary>
        
        private bool _logEnabled;
        /// <summary>
        /// The is log enable readonly
        /// </summary>
        private bool _isLogEnabledReadonly;

        /// <summary>
        /// Gets or sets a value indicating whether log is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if log is enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "LogEnabled")]
        public bool LogEnabled { get => _logEnabled; set => _logEnabled = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigurationLog"/> is log enable readonly, that is, set by an internal configuration file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if log enable readonly; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsLogEnabledReadonly")]
        public bool IsLogEnabledReadonly { get => _isLogEnabledReadonly; set => _isLogEnabledReadonly = value; }
    }
}
