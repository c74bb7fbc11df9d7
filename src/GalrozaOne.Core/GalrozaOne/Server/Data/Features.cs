using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Server features
    /// </summary>
    [DataContract]
    public class Features
    {
        /// <summary>
        /// Kept sorted by the Namespaces setter, which also rebuilds _namespaceSet, so the array
        /// and the set always describe the same namespaces.
        /// </summary>
        private string[] _namespaces;
        /// <summary>
        /// Case-insensitive lookup copy of _namespaces; it stays null until Namespaces is assigned,
        /// so HasNamespace needs that assignment first.
        /// </summary>
        private ISet<string> _namespaceSet;

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        [DataMember(Name = "HostName")]
        public string? HostName { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [DataMember(Name = "Location", EmitDefaultValue = false)]
        public string? Location { get; set; }

        /// <summary>
        /// Server system version
        /// </summary>
        [DataMember(Name = "Version")]
        public Version? Version { get; set; }

        /// <summary>
        /// Server system version
        /// </summary>
        [DataMember(Name = "ServerVersion")]
        public string? LiteralVersion
        {
            // Round-trips Version through its string form under the "ServerVersion" member; a null
            // Version makes the getter return null.
            get => Version?.ToString();
            // Version.Parse throws on null or malformed text, so a bad "ServerVersion" value fails
            // deserialization instead of leaving Version unset.
            set => Version = Version.Parse(value);
        }

        /// <summary>
        /// Gets the API level (0: undefined; 9+)
        /// </summary>
        /// <value>The API version.</value>
        [DataMember(Name = "ApiLevel")]
        public Version? ApiLevel { get; set; } = new Version(9, 0);

        /// <summary>
        /// Gets the list of accepted namespaces.
        /// </summary>
        /// <value>The namespaces.</value>
        [XmlArrayItem("Namespace")]
        [DataMember(Name = "Namespaces")]
        public string[] Namespaces
        {
            get => _namespaces;
            set
            {
                // Sorting ordinally here gives a stable order however the list arrives; a null
                // value throws before either field is touched.
                _namespaces = value.OrderBy(ns => ns).ToArray();
                // Matching ignores case, so "Backup" and "backup" count as the same namespace even
                // though both stay in the sorted array.
                _namespaceSet = new HashSet<string>(_namespaces, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Indicates that client may focus on realtime key access
        /// </summary>
        /// <value><c>true</c> if [keyring realtime]; otherwise, <c>false</c>.</value>
        [DataMember(Name = "RealTimeSyncKeyrings")]
        public bool RealTimeSyncKeyrings { get; set; }

        /// <summary>
        /// Indicates that offline test account (*ServerOfflineTestAccount*) is accepted
        /// </summary>
        [DataMember(Name = "AllowTestAccount")]
        public bool AllowTestAccount { get; set; }

        /// <summary>
        /// Indicates if server accepts writing into upper keyring
        /// </summary>
        [DataMember(Name = "ParentWriteKeyrings")]
        public bool ParentWriteKeyrings { get; set; }

        /// <summary>
        /// Hashes of interfaces implemented on server
        /// </summary>
        /// <value>InterfacesApiList collection.</value>
        [DataMember(Name = "InterfacesApiList")]
        public List<string> InterfacesApiList { get; set; }

        /// <summary>
        /// Hashes of interfaces implemented on server
        /// </summary>
        /// <value>InterfacesDictionary collection.</value>
        [DataMember(Name = "InterfacesDictionary")]
        public Dictionary<string, string> InterfacesDictionary { get; set; }

        /// <summary>
        /// Gets or sets the size of the cluster.
        /// </summary>
        [Description("Storage cluster size, in bytes")]
        [DataMember(Name = "ClusterSize")]
        public int ClusterSize { get; set; } = UnitsUtility.KiB(1);

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Features"/> has per connection authentication key.
        /// </summary>
        /// <value><c>true</c> if per connection authentication key; otherwise, <c>false</c>.</value>
        [Description("Indicates if there is a per connection authentication key, or provided by client")]
        [DataMember(Name = "PerConnectionAuthenticationKey")]
        public bool PerConnectionAuthenticationKey { get; set; } = true;

        /// <summary>
        /// Gets the top-level allowed account name
        /// </summary>
        [Description("Gets the top-level allowed account")]
        [DataMember(Name = "RootAccountName")]
        public AccountName? RootAccountName { get; set; }

        /// <summary>
        /// Gets the name of folder where server related data will be stored.
        /// </summary>
        public AccountName? ServerDataAccountName
        {
            get
            {
                var rootAccountName = RootAccountName;
                if (rootAccountName == null)
                    return null;
                // The server's own data folder is a child of the root account derived from
                // HostName, so two hosts under one root get separate folders.
                return rootAccountName.GetServerChildName(HostName);
            }
        }

        /// <summary>
        /// Determines whether this instance has namespace.
        /// </summary>
        public bool HasNamespace(string ns)
        {
            // Case-insensitive test against the set built by the Namespaces setter; throws if
            // Namespaces was never assigned.
            return _namespaceSet.Contains(ns);
        }
    }
}
