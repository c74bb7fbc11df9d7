namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Information about deletion
    /// </summary>
    public class DeletionInformation
    {
        /// <summary>
        /// Result was not found
        /// </summary>
        public static readonly DeletionInformation NotFound = null;

        /// <summary>
        /// Result is OK, deleted
        /// </summary>
        public static readonly DeletionInformation OK = new DeletionInformation(true);

        /// <summary>
        /// Result is NotDeleted
        /// </summary>
        public static readonly DeletionInformation NotDeleted = new DeletionInformation(false);

        /// <summary>
        /// Whether it is done or not
        /// </summary>
        private readonly bool deleted;

        /// <summary>
        /// Initializes a new instance of the DeletionInformation class.
        /// </summary>
        /// <param name="deleted">if set to <c>true</c> [deleted].</param>
        public DeletionInformation(bool deleted)
        {
            this.deleted = deleted;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DeletionInformation"/> is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Deleted
        {
            get
            {
                return deleted;
            }
        }

        /// <summary>
        /// Creates the specified result.
        /// </summary>
        /// <param name="result">if set to <c>true</c> then found and deleted; if <c>false</c> then found but not deleted; otherwise, not found.</param>
        /// <returns></returns>
        public static DeletionInformation Create(bool? result)
        {
            // A null argument means the item was not found. That case maps to NotFound, which is
            // itself null, so callers must expect a null result.
            if (!result.HasValue)
                return NotFound;
            if (!result.Value)
                return NotDeleted;
            return OK;
        }

        /// <summary>
        /// Determines whether [was deleted] [the specified information].
        /// </summary>
        /// <param name="information">The information.</param>
        /// <returns></returns>
        public static bool WasDeleted(DeletionInformation information)
        {
            // A null value means NotFound, and it counts as not deleted.
            if (information == null)
                return false;
            return information.Deleted;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var value = obj as DeletionInformation;
            // Equality depends only on the Deleted flag. Any two instances with the same flag are
            // equal, even if they are not OK or NotDeleted.
            if (value == null)
                return false;
            return Deleted == value.Deleted;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash matches Equals: 1 for deleted and 0 for not deleted.
            return Deleted ? 1 : 0;
        }
    }
}
