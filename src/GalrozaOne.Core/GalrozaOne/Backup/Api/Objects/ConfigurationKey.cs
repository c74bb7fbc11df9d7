using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Api.Objects
{
    /// <summary>
    /// Injectable strategy definition.
    /// Used to help user.
    /// </summary>

    [DataContract]
    [Description("Injectable strategy definition. Used to help user.")]
    [Serializable]
    public class ConfigurationKey : ISerializable
    {
        /// <summary>
        /// Key
        /// </summary>
        private readonly string _key;
        /// <summary>
        /// Descriptions, by language
        /// </summary>
        private readonly IDictionary<string, string> _descriptions;
        /// <summary>
        /// Format description
        /// </summary>
        private readonly string _format;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationKey"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="descriptions">The descriptions.</param>
        /// <param name="format">The format.</param>
        public ConfigurationKey(string key, IDictionary<string, string> descriptions, string format)
        {
            // The descriptions dictionary is stored as given, without a copy, so later changes by
            // the caller show through Descriptions.
            _key = key;
            _descriptions = descriptions;
            _format = format;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationKey" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected ConfigurationKey(SerializationInfo info, StreamingContext context)
        {
            // These names must match the ones written in GetObjectData, or deserialization will
            // not find the values.
            _key = info.GetValue<string>("Key");
            _descriptions = info.GetValue<IDictionary<string, string>>("Descriptions");
            _format = info.GetValue<string>("Format");
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        [DataMember]
        [Description("Strategy key")]
        public string Key { get { return _key; } }

        /// <summary>
        /// Descriptions, by language.
        /// </summary>
        [DataMember]
        [Description("Strategy description (by supported language)")]
        public IDictionary<string, string> Descriptions { get { return _descriptions; } }

        /// <summary>
        /// Gets the description, following the current culture hierarchy.
        /// If not specifically defined, tries the English version.
        /// </summary>
        public string Description
        {
            // Lookup order for a culture such as "fr-CA": "fr-CA", then "fr", then the invariant
            // culture (empty name); only after that chain fails is "en" tried, with its own chain
            // down to invariant. The result is null when nothing matches, and an empty-name entry
            // in Descriptions is returned before the English fallback is reached.
            get
            {
                // get the description for the current culture (multithreaded-compliant)
                string description = GetDescriptionFor(Fiber.CurrentCulture);
                if (description == null)
                    description = GetDescriptionFor(CultureInfo.GetCultureInfo("en"));
                return description;
            }
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        [DataMember]
        [Description("Strategy format")]
        public string Format { get { return _format; } }

        /// <summary>
        /// When implemented by a class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the object. 
        /// </summary>
        /// <param name="info">A <see cref="T:System.Runtime.Serialization.SerializationInfo" /> object to be populated with information.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Names written here are read back by the protected constructor; both must change
            // together.
            info.AddValue("Key", Key);
            info.AddValue("Descriptions", Descriptions);
            info.AddValue("Format", Format);
        }

        /// <summary>
        /// Gets the description by checking all parents.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        private string GetDescriptionFor(CultureInfo culture)
        {
            // Recurses up through parent cultures, ending at the invariant culture, whose name is
            // empty. That culture is looked up once before the loop stops. Descriptions must not
            // be null, or the lookup throws. Keys are compared with the dictionary's own comparer,
            // so case sensitivity depends on how the dictionary was built.
            string description;
            // even culture has a name, may not have a description in this culture
            // so, we have to check all parents
            if (Descriptions.TryGetValue(culture.Name, out description))
                return description;
            // has no parent, no description
            if (culture.Name.IsNullOrEmpty())
                return null;
            // check parent
            return GetDescriptionFor(culture.Parent);
        }
    }
}
