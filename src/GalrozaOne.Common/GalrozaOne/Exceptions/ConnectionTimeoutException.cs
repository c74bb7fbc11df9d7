using System;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// A connection to the host could not be made in the time given.
    /// </summary>
    public class ConnectionTimeoutException : ConnectionException
    {
        public ConnectionTimeoutException(ExceptionCode code, Uri hostPort, Exception? innerException) : base(code, hostPort, innerException)
        {
        }
    }
}
