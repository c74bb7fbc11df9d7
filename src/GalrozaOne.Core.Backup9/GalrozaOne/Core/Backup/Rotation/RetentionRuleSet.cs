using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace GalrozaOne.Core.Backup.Rotation
{
    /// <summary>
    /// Rule sets, contains list of rules
    /// </summary>
    [Serializable]
    public class RetentionRuleSet
    {
        private RetentionRule[] rules;
        /// <summary>
        /// Initializes a new instance of the <see cref="RetentionRuleSet"/> class.
        /// </summary>
        /// <param name="rules">The rules.</param>
        public RetentionRuleSet(IList<RetentionRule> rules)
        {
            Initialize(rules);
        }

        /// <summary>
        /// Gets the rules.
        /// </summary>
        /// <value>
        /// The rules.
        /// </value>
        [XmlIgnore]
        [GalrozaOne.Serialization.Serialize(Name = "Rules")]
        public RetentionRule[] Rules
        {
            get { return rules; }
            protected set { this.rules = value; }
        }

        private void Initialize(IList<RetentionRule> rules)
        {
            // Every rule is checked before anything is stored, so a failed construction leaves no
            // partial rule set.
            foreach (var rule in rules)
                if (!rule.IsComplete)
                    throw new ArgumentException("Incomplete rule");
            // OrderBy is stable, so rules with equal After keep their given order; ToArray takes a
            // copy of the caller's list.
            Rules = rules.OrderBy(_ => _.After).ToArray();
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="RetentionRuleSet"/> to <see cref="RetentionRule"/>[].
        /// </summary>
        /// <param name="retentionRuleSet">The rule.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator RetentionRule[](RetentionRuleSet retentionRuleSet) => retentionRuleSet.Rules;
    }
}
