namespace GalrozaOne.IO
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Port and transport
    /// </summary>
    [DebuggerDisplay("{Port}({Transport})")]
    public class PortTransport
    {
        /// <summary>
        /// The port
        /// </summary>
        private readonly int port;
        /// <summary>
        /// The transport
        /// </summary>
        private readonly TransportSecurity transport;

        /// <summary>
        /// Initializes a new instance of the <see cref="PortTransport"/> class.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="transport">The transport.</param>
        public PortTransport(int port, TransportSecurity transport)
        {
            this.port = port;
            this.transport = transport;
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port => port;

        /// <summary>
        /// Gets the transport.
        /// </summary>
        /// <value>
        /// The transport.
        /// </value>
        public TransportSecurity Transport => transport;


        /// <summary>
        /// Gets the scheme.
        /// </summary>
        /// <value>
        /// The scheme.
        /// </value>
        public string Scheme
        {
            get
            {
                // Only two security modes map to a scheme; any other enum value throws, so adding
                // a member requires a case here.
                switch (Transport)
                {
                    case TransportSecurity.None:
                        return Uri.UriSchemeHttp;
                    case TransportSecurity.Tls:
                        return Uri.UriSchemeHttps;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object? obj) => Equals(obj as PortTransport);

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(PortTransport? other)
        {
            // Null, and any object that is not a PortTransport (via the "as" cast in the
            // override), compare as unequal.
            if (other == null)
                return false;
            // Equality requires both port and transport to match, consistent with the hash below.
            if (Port == other.Port)
                return Transport == other.Transport;
            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of both fields, so equal instances always hash equally. Pairs with
            // swapped-looking values can collide, which only affects bucket spread.
            return Port ^ Transport.GetHashCode();
        }
    }
}
