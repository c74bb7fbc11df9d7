/*
 * Holds include and exclude lists of EntryPath for a file selection. The lists are created once
 * and exposed directly, so callers edit them in place rather than replacing them. For
 * ISerializable, GetObjectData writes both as arrays under the keys Include and Exclude, and the
 * protected constructor turns them back into lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Objects
{
    /// <summary>
    /// Selection of files
    /// </summary>
    public class Selection : ISerializable
    {
        private readonly List<EntryPath> _include;
        private readonly List<EntryPath> _exclude;

        public Selection()
        {
            _include = new List<EntryPath>();
            _exclude = new List<EntryPath>();
        }

        protected Selection(SerializationInfo info, StreamingContext context)
        {
            // A missing key yields an empty list, so data lacking either entry still loads with
            // non-null lists.
            _include = info.TryGetValue<EntryPath[]>(nameof(Include), out var include) ? include.ToList() : new List<EntryPath>();
            _exclude = info.TryGetValue<EntryPath[]>(nameof(Exclude), out var exclude) ? exclude.ToList() : new List<EntryPath>();
        }

        /// <summary>
        /// Gets the files to include
        /// </summary>
        [DataMember(Name = nameof(Include))]
        public List<EntryPath> Include { get { return _include; } }

        /// <summary>
        /// Gets the files to exclude
        /// </summary>
        [DataMember(Name = nameof(Exclude))]
        public List<EntryPath> Exclude { get { return _exclude; } }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Include), Include.ToArray());
            info.AddValue(nameof(Exclude), Exclude.ToArray());
        }
    }
}
