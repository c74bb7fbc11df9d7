namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using GalrozaOne.IO.FS9;
    using GalrozaOne.Utility;
    using GalrozaOne.Serialization;

    /// <summary>
    /// The DataMember and Serialize names are the stored format, so renaming one stops saved
    /// records from loading that value.
    /// </summary>
    [Serializable]
    [DataContract(Name = "FragmentEntryVersionAttributes")]
    public class FragmentEntryVersionAttributes
    {
        /// <summary>
        /// Creation time
        /// </summary>
        private DateTime? creationTime;
        
        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>The creation time.</value>
        [DataMember(Name = "CreationTime")]
        public DateTime? CreationTime
        {
            // Null is a valid value here.
            [Serialize(Name = "CreationTime")]
            get { return creationTime; }
            [Serialize(Name = "CreationTime")]
            set { creationTime = value; }
        }
        /// <summary>
        /// Last writing time
        /// </summary>
        private DateTime? lastWriteTime;
        
        /// <summary>
        /// Gets the last write time.
        /// </summary>
        /// <value>The last write time.</value>
        [DataMember(Name = "LastWriteTime")]
        public DateTime? LastWriteTime
        {
            [Serialize(Name = "LastWriteTime")]
            get { return lastWriteTime; }
            [Serialize(Name = "LastWriteTime")]
            set { lastWriteTime = value; }
        }


        /// <summary>
        /// Sets the file attributes.
        /// </summary>
        /// <param name="fileAttributes">The file attributes.</param>
        [Serialize(Name = "Attributes")]
        public void SetFileAttributes(FileAttributes fileAttributes)
        {
            // Type and Attributes are both set from the same flags in one call, so they never come
            // from different inputs.
            Type = fileAttributes.ToEntryVersionType();
            Attributes = fileAttributes.ToEntryVersionAttributes();
        }

        /// <summary>
        /// The item type.
        /// </summary>
        private EntryVersionType type;
        
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        [DataMember(Name = "Type", EmitDefaultValue = false)]
        public EntryVersionType Type
        {
            [Serialize(Name = "Type")]
            get { return type; }
            [Serialize(Name = "Type")]
            set { type = value; }
        }
        /// <summary>
        /// Item attributes
        /// </summary>
        EntryVersionAttributes attributes;
        
        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        [DataMember(Name = "Attributes2", EmitDefaultValue = false)]
        public EntryVersionAttributes Attributes
        {
            // Stored as "Attributes2" under both serializers, apart from the "Attributes" name on
            // SetFileAttributes; keep the two names distinct. A default value is left out of
            // data-contract output.
            [Serialize(Name = "Attributes2")]
            get { return attributes; }
            [Serialize(Name = "Attributes2")]
            set { attributes = value; }
        }
    }
}
