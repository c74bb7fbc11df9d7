using GalrozaOne.Exceptions;
using GalrozaOne.Utility;
using System;
using System.Linq;

namespace GalrozaOne.Core.Exceptions
{
    /// <summary>
    /// RPC exception
    /// </summary>
    public class ServerException : CoreException, IUriHolderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerException"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="innerException">The inner exception.</param>
        public ServerException(ExceptionCode code, Exception innerException) : base(code, innerException)
        {
            // Takes the first inner exception in the chain that carries a URI, so a server address
            // found deep in the error is kept at this level.
            var innerUriHolderException = innerException.GetAllInnerExceptions().OfType<IUriHolderException>().FirstOrDefault();
            if (innerUriHolderException != null)
                Uri = innerUriHolderException.Uri;
            // Recorded even when no URI was found; the value is then null.
            AddData(nameof(Uri), Uri?.ToString());
        }

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri { get; set; }
    }
}
