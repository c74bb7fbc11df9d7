using System;

namespace GalrozaOne.Azure.Models {
    public class SingleValueLegacyExtendedProperty {
        /// <summary>
        /// The value of the property
        /// </summary>
        [Newtonsoft.Json.JsonProperty("value")]
        public string Value;

        /// <summary>
        /// The ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id")]
        public string FullID;

        /// <summary>
        /// The raw ID
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public long ID {
            get {
                // Uses the second space-separated token; a null FullID or one without a space
                // throws.
                var part = FullID.Split(' ')[1];
                // The prefix check ignores case, so "0X1A" gives 26; other tokens parse as
                // decimal.
                if (part.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToInt64(part.Substring(2), 16);
                return Convert.ToInt64(part, 10);
            }
        }
    }
} // GalrozaOne.Azure.Models
