using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace GalrozaOne.Core.Licensing
{
    /// <summary>
    /// Use that can be provided
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.8.4161.0")]
    [XmlType(Namespace = "http://xsd.galroza.one")]
    [XmlRoot(Namespace = "http://xsd.galroza.one", IsNullable = false)]
    public enum Use
    {
        /// <summary>
        /// Common with runtime, if possible.
        /// </summary>
        Common,
        /// <summary>
        /// Console
        /// </summary>
        Console,
        /// <summary>
        /// Core
        /// </summary>
        Core,
        /// <summary>
        /// Server
        /// </summary>
        Server,
        /// <summary>
        /// Tools
        /// </summary>
        Tools,
    }
}
