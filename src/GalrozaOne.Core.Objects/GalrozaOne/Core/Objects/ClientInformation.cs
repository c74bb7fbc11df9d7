/*
 * Describes the client program and machine behind logged data: product name, host, computer id, OS
 * and version. One constructor fills these from product information and the local OS. The other
 * reads the same five fields from a log entry's values, and any field the entry lacks is left
 * null. AddDimensionalValues writes the fields under the same value instances the entry
 * constructor reads, and GetDimensionalValues and ToLog9Entry build on it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Objects
{
    [DataContract(Name = nameof(ClientInformation))]
    public class ClientInformation
    {
        /// <summary>
        /// Product name of the client
        /// </summary>
        [DataMember(Name = "Product")] public readonly string ProductName;
        /// <summary>
        /// Host name
        /// </summary>
        [DataMember(Name = "Host")] public readonly HostValue Host;
        /// <summary>
        /// Computer GUID
        /// </summary>
        [DataMember(Name = "ComputerUid")] public readonly string ComputerUid;
        /// <summary>
        /// The system information.
        /// </summary>
        [DataMember(Name = "SystemInformation")] public readonly OSValue SystemInformation;
        /// <summary>
        /// Version.
        /// </summary>
        [DataMember(Name = "Version")] public readonly VersionValue Version;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientInformation"/> class.
        /// </summary>
        /// <param name="productInformation">The product information.</param>
        /// <param name="host">The host.</param>
        public ClientInformation(ProductInformation productInformation, string host = null)
        {
            ProductName = productInformation.ProductName;
            // A host given by the caller wins. Otherwise the local machine name is used, converted
            // from string to HostValue on assignment.
            Host = host ?? OSInformation.MachineName;
            // ComputerUid is filled from the OS product ID.
            ComputerUid = OSInformation.ProductID;
            SystemInformation = OSInformation.System;
            Version = productInformation.Version;
        }

        public ClientInformation(Log9Entry entry)
        {
            // Each TryGet can give null for a missing value. Name and computer id are unwrapped to
            // strings, while host, OS and version keep their value objects.
            ProductName = ValueInstance.ClientName.TryGet(entry)?.Value;
            Host = ValueInstance.ClientHost.TryGet(entry);
            ComputerUid = ValueInstance.ClientComputerUid.TryGet(entry)?.Value;
            SystemInformation = ValueInstance.ClientOS.TryGet(entry);
            Version = ValueInstance.ClientVersion.TryGet(entry);
        }

        /// <summary>
        /// Gets the dimensional values.
        /// </summary>
        public IDictionary<string, AnyValue> GetDimensionalValues()
        {
            // A new dictionary is built on each call, so callers never share one.
            var dictionary = new Dictionary<string, AnyValue>();
            AddDimensionalValues(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Adds the dimensional values.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public void AddDimensionalValues(Dictionary<string, AnyValue> dictionary)
        {
            // This writes into the caller's dictionary, so client fields can be merged with values
            // from other sources before they go into an entry.
            ValueInstance.ClientName.Add(dictionary, ProductName);
            ValueInstance.ClientHost.Add(dictionary, Host);
            ValueInstance.ClientComputerUid.Add(dictionary, ComputerUid);
            ValueInstance.ClientOS.Add(dictionary, SystemInformation);
            ValueInstance.ClientVersion.Add(dictionary, Version);
        }

        public Log9Entry ToLog9Entry(Log9Entry entry)
            => entry.WithValues(GetDimensionalValues());
    }
}
