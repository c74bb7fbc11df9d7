/*
 * Holds an extension's metadata in serializable form, with each property mapped to a named data
 * member. The version is stored as plain text and turned into a Version object only when read.
 */
using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Extension
{
    /// <summary>
    /// Object that stores extension info (as serialized)
    /// </summary>
    [DataContract(Name = "ExtensionInfo")]
    public class ExtensionInfo
    {
        private string id;
        private string executableName;
        private string @interface;
        private string displayName;
        private string codePage;
        private string literalVersion;

        [DataMember(Name = "ID")]
        public string ID
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Serialized under the name "Entry" rather than the property name, so data using that key
        /// fills this property.
        /// </summary>
        [DataMember(Name = "Entry")]
        public string ExecutableName
        {
            get => executableName;
            set => executableName = value;
        }

        [DataMember(Name = "Interface")]
        public string Interface
        {
            get => @interface;
            set => @interface = value;
        }

        [DataMember(Name = "DisplayName")]
        public string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        [DataMember(Name = "CodePage")]
        public string CodePage
        {
            get => codePage;
            set => codePage = value;
        }

        [DataMember(Name = "Version")]
        public string LiteralVersion
        {
            get => literalVersion;
            set => literalVersion = value;
        }

        /// <summary>
        /// Not a data member, and parsed again on every read. Null or malformed text such as "1.x"
        /// yields null, while "1.2.3" yields a Version whose Build is 3.
        /// </summary>
        public Version Version => System.Version.TryParse(LiteralVersion, out var version) ? version : null;
    }
}
