using System.Runtime.Serialization;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Drive portion of a resource path; concrete drive kinds provide the path text.
    /// </summary>
    [DataContract(Name = "AzurePathDrivePart")]
    public abstract class AzurePathDrivePart
    {
        /// <summary>
        /// Gets the drive path.
        /// </summary>
        /// <value>
        /// The drive path.
        /// </value>
        public abstract string DrivePath { get; }

        /// <summary>
        /// Builds a path under this drive from the optional spec.
        /// </summary>
        public abstract string GetPath(string spec);
    }
}
