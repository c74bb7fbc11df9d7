namespace GalrozaOne.Unix.IO
{
    /// <summary>
    /// (owner, group) couple
    /// </summary>
    public class OwnerGroup
    {
        /// <summary>
        /// The owner ID
        /// </summary>
        public int Owner;
        /// <summary>
        /// The group ID
        /// </summary>
        public int Group;
    }
}
