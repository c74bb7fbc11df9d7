using System;
using System.Collections.Generic;
using GalrozaOne.Core.Objects.Security;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Provides servers for how to connect
/// </summary>
public interface IServersConfigurationProvider
{
    /// <summary>
    ///  Gets the servers.
    /// </summary>
    /// <param name="accountName">The account name.</param>
    IEnumerable<Uri> GetServers(AccountName accountName);
}
