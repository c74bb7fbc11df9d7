using System;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// A processed entry
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProcessedEntry : ISerializable
    {
        /// <summary>
        /// Gets the thread ID.
        /// </summary>
        /// <value>
        /// The thread ID.
        /// </value>
        [DataMember(Name = "Thread")]
        public int ThreadID { get; }
        /// <summary>
        /// Gets the entry path.
        /// </summary>
        /// <value>
        /// The entry path.
        /// </value>
        [DataMember(Name = "Path")]
        public EntryPath Path { get; }
        /// <summary>
        /// Gets a value indicating whether this <see cref="ProcessedEntry"/> is archive.
        /// </summary>
        /// <value>
        /// <c>true</c> if archive; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "Archiving", EmitDefaultValue = false)]
        public bool Archiving { get; }

        public ProcessedEntry(EntryPath path, int threadID, bool archiving)
        {
            // The path is shallow-cloned so later changes to the caller's path object do not alter
            // this entry.
            Path = path.ShallowClone();
            ThreadID = threadID;
            Archiving = archiving;
        }

        /// <summary>
        /// Archiving defaults to false when absent; Thread and Path are required.
        /// </summary>
        protected ProcessedEntry(SerializationInfo info, StreamingContext context)
        {
            ThreadID = info.GetValue<int>("Thread");
            Path = info.GetValue<EntryPath>("Path");
            Archiving = info.GetValueOrDefault<bool>("Archiving", false);
        }

        /// <summary>
        /// Keys "Thread" and "Path" differ from the property names and must match the reading
        /// constructor and the data contract names.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Thread", ThreadID);
            info.AddValue("Path", Path);
            info.AddValue("Archiving", Archiving);
        }
    }
}
