namespace GalrozaOne.IO.FS9;

/// <summary>
/// FileSystem9 with throttling, proxy support,...
/// </summary>
public interface INetworkingFileSystem9 : IProxyFileSystem9
{
    /// <summary>
    /// Gets or sets the maximum bytes per second.
    /// </summary>
    /// <value>
    /// The maximum bytes per second.
    /// </value>
    long? BytesPerSecond { get; set; }

    /// <summary>
    /// Gets the connection audit.
    /// </summary>
    ConnectionAudit ConnectionAudit { get; }

    /// <summary>
    /// Sets the timeout.
    /// </summary>
    /// <param name="retryTimeout">The retry timeout.</param>
    /// <param name="connectTimeout">The connect timeout.</param>
    /// <param name="readTimeout">The read timeout.</param>
    /// <param name="writeTimeout">The write timeout.</param>
    void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null);

    /// <summary>
    /// Sets the mtu.
    /// </summary>
    /// <param name="mtu">The mtu.</param>
    void SetMtu(int mtu);
}
