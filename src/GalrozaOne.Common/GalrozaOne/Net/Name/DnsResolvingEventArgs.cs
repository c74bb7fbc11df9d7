using System;
using System.Net;
using GalrozaOne.Events;

namespace GalrozaOne.Net.Name;

/// <summary>
/// Resolving event arguments.
/// </summary>
/// <seealso cref="System.EventArgs"/>
public class DnsResolvingEventArgs : EventArgs
{
    /// <summary>
    /// Fixed at construction; handlers can only change the addresses.
    /// </summary>
    private readonly string hostName;
    /// <summary>
    /// Null means no handler has answered, and the default resolution will run.
    /// </summary>
    private IPAddress[]? addresses;

    /// <summary>
    /// Initializes a new instance of the <see cref="DnsResolvingEventArgs"/> class.
    /// </summary>
    /// <param name="hostName">Name of the host.</param>
    public DnsResolvingEventArgs(string hostName)
    {
        this.hostName = hostName;
    }
    
    /// <summary>
    /// Gets the name of the host being resolved.
    /// </summary>
    /// <value>
    /// The name of the host.
    /// </value>
    public string HostName => hostName;

    /// <summary>
    /// Gets or sets the addresses to use for this resolution.
    /// </summary>
    /// <value>
    /// The addresses.
    /// </value>
    public IPAddress[]? Addresses { get => addresses; set => addresses = value; }
}
