using System.Reflection;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Security;

/// <summary>
///     Application firewall management
/// </summary>
[PlatformImplementation]
public interface IFirewallProvider
{
    /// <summary>
    ///     Allow the specified assembly for requested port
    /// </summary>
    /// <param name="ruleID">The rule ID.</param>
    /// <param name="assembly">The assembly.</param>
    /// <param name="port">The port.</param>
    /// <returns>
    ///     <c>true</c> If success; <c>false</c> otherwise (already exists) or if we can't.
    /// </returns>
    bool Allow(string ruleID, Assembly assembly, int? port);

    /// <summary>
    ///     Disallow the specified assembly for requested port
    /// </summary>
    /// <param name="ruleID">The rule ID.</param>
    /// <param name="port">The port.</param>
    /// <returns>
    ///     <c>true</c> If success; <c>false</c> otherwise (nothing removed) or if we can't.
    /// </returns>
    bool Disallow(string ruleID, int? port);
}
