using System;
using GalrozaOne.Http;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Exception tied to a host port
    /// </summary>
    public class ConnectionException : TechnicalException, IUriHolderException
    {
        private Uri? _hostPort;

        public ConnectionException(ExceptionCode code, Uri hostPort, Exception? innerException) : base(code, innerException)
        {
            HostPort = hostPort;
            // The host is also copied into Data so it appears wherever exception data is reported.
            AddData("Host", hostPort);
        }

        /// <summary>
        /// Exposes the host to code that handles any IUriHolderException without knowing this type.
        /// </summary>
        Uri? IUriHolderException.Uri => HostPort;

        /// <summary>
        /// Host-port of this connection
        /// </summary>
        public Uri? HostPort
        {
            get => _hostPort;
            set => _hostPort = value;
        }
    }
}
