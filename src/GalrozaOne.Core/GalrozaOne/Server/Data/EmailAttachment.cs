using System;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Represents an attachment
    /// </summary>
    [DataContract]
    public class EmailAttachment
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = "Type")]
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the byte data.
        /// </summary>
        /// <value>
        /// The byte data.
        /// </value>
        [DataMember(Name = "Data", EmitDefaultValue = false)]
        public byte[] ByteData { get; set; }
        /// <summary>
        /// Gets or sets the base64 data.
        /// </summary>
        /// <value>
        /// The base64 data.
        /// </value>
        [DataMember(Name = "Base64Data", EmitDefaultValue = false)]
        public string Base64Data { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            // ByteData takes priority over Base64Data. If both are null, System.Convert.FromBase64String
            // throws ArgumentNullException.
            get { return ByteData ?? System.Convert.FromBase64String(Base64Data); }
            set
            {
                // The setter always stores the data as Base64 and clears ByteData, so only one
                // form is ever kept. Setting the value to null throws ArgumentNullException.
                ByteData = null;
                Base64Data = System.Convert.ToBase64String(value);
            }
        }
    }
}
