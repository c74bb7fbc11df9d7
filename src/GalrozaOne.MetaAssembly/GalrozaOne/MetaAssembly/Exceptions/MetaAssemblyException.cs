using System;

namespace GalrozaOne.MetaAssembly.Exceptions
{
    /// <summary>
    /// Raised when the factory can't provide an instance.
    /// </summary>
    public class MetaAssemblyException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaAssemblyException"/> class.
        /// </summary>
        public MetaAssemblyException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}
