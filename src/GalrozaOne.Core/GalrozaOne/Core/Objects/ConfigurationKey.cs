using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// Injectable strategy definition. Used to help user.
    /// </summary>
    [Serializable]
    [Description("Injectable strategy definition. Used to help user.")]
    [DataContract]
    public class ConfigurationKey : ISerializable
    {
        /// <summary>
        /// Gets the strategy key.
        /// </summary>
        /// <value>
        /// The strategy key.
        /// </value>
        [Description("Strategy key")]
        [DataMember]
        public string Key { get; }
        /// <summary>
        /// Gets the strategy description.
        /// </summary>
        /// <value>
        /// The strategy description.
        /// </value>
        [Description("Strategy description (by supported language)")]
        [DataMember]
        public IDictionary<string, string> Descriptions { get; }

        /// <summary>
        /// Gets the ConfigurationKey description for the current culture
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            // Falls back to English when neither the current culture nor any of its parents has a
            // description; null if English is also missing.
            get { return GetConfigurationKey(Threading.Fiber.CurrentCulture) ?? GetConfigurationKey(CultureInfo.GetCultureInfo("en")); }
        }

        /// <summary>
        /// Gets the strategy format.
        /// </summary>
        /// <value>
        /// Format of the strategy.
        /// </value>
        [Description("Strategy format")]
        [DataMember]
        public string Format { get; }

        /// <summary>
        /// Descriptions is kept as given, not copied, so later changes to the dictionary are
        /// visible here.
        /// </summary>
        public ConfigurationKey(string key, IDictionary<string, string> descriptions, string format)
        {
            Key = key;
            Descriptions = descriptions;
            Format = format;
        }

        /// <summary>
        /// Deserialization reads the same names GetObjectData writes; renaming a property changes
        /// the stored key.
        /// </summary>
        protected ConfigurationKey(SerializationInfo info, StreamingContext context)
        {
            Key = info.GetValue<string>(nameof(Key));
            Descriptions = info.GetValue<IDictionary<string, string>>(nameof(Descriptions));
            Format = info.GetValue<string>(nameof(Format));
        }

        /// <summary>
        /// Gets the configuration key for a given culture.
        /// </summary>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns>The appropriate description, or null</returns>
        string GetConfigurationKey(CultureInfo cultureInfo)
        {
            // Looks up the exact culture name first, e.g. "fr-CA", then walks up through parents
            // ("fr", then the invariant culture with an empty name).
            if (Descriptions.TryGetValue(cultureInfo.Name, out var result))
                return result;
            // The invariant culture is the root of the parent chain, so stopping on an empty name
            // ends the recursion.
            if (cultureInfo.Name.IsNullOrEmpty())
                return null;
            // Recursing on Parent lets "fr-CA" reuse a "fr" description when no regional entry
            // exists.
            return GetConfigurationKey(cultureInfo.Parent);
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Key), Key);
            info.AddValue(nameof(Descriptions), Descriptions);
            info.AddValue(nameof(Format), Format);
        }
    }
}
