using System;

namespace GalrozaOne.Cache
{
    /// <summary>
    /// Attribute to declare that a method can be cached with an ID
    /// </summary>
    public class JobIDAttribute : Attribute
    {
        readonly string _id;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobIDAttribute"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public JobIDAttribute(string id)
        {
            // The ID is fixed at construction and cannot be changed afterwards, unlike
            // LowPriority, which stays settable.
            _id = id;
        }

        /// <summary>
        /// Indicates whether this job can be ran later (does not involve user interaction etc.).
        /// </summary>
        /// <value>
        /// 	<see langword="true"/> if this job has low priority; otherwise, <see langword="false"/>.
        /// </value>
        public bool LowPriority { get; set; }

        /// <summary>
        /// Gets a value identifying this job.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public string ID
        {
            get { return _id; }
        }
    }
}
