using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Describes a strategy applied to an account
    /// </summary>
    [DataContract]
    public class AppliedStrategy
    {
        /// <summary>
        /// Account applying the strategy
        /// </summary>
        [DataMember(Name = "AppliedBy")]
        [Description("Account applying strategy")]
        public string AppliedBy { get; set; }
        /// <summary>
        /// Reference to strategy
        /// </summary>
        [DataMember(Name = "StrategyReference")]
        [Description("Strategy reference")]
        public StrategyReference StrategyReference { get; set; }
    }
}
