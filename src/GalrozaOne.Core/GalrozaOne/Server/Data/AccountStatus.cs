using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Describes an account status, for real time information
    /// </summary>
    [DataContract]
    public class AccountStatus : AccountSummary
    {
        /// <summary>
        /// Applied strategies (map AppliedBy to StrategyReference, because AppliedBy is unique in each account), by name
        /// </summary>
        [Description("Deprecated - do not use")]
        [DataMember(Name = "AppliedStrategies", EmitDefaultValue = false)]
        public Dictionary<string, StrategyReference> AppliedStrategies { get; set; }
        /// <summary>
        /// Gets or sets the applied strategies2.
        /// </summary>
        /// <value>
        /// The applied strategies2.
        /// </value>
        [DataMember(Name = "AppliedStrategies2", EmitDefaultValue = false)]
        public AppliedStrategy[] AppliedStrategies2 { get; set; }

        /// <summary>
        /// Gets the applied strategies.
        /// </summary>
        /// <returns>returns applied strategy.</returns>
        public IDictionary<string, StrategyReference> GetAppliedStrategies()
        {
            // AppliedStrategies2 takes priority whenever it is present, and the older dictionary
            // is used only when it is null. The result is null when both are null.
            if (AppliedStrategies2 != null)
                return AppliedStrategies2.ToDictionary(
                    a => a.AppliedBy,
                    a => a.StrategyReference);
            return AppliedStrategies;
        }
    }
}
