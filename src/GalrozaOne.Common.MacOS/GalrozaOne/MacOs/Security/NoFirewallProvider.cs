using System.Reflection;
using GalrozaOne.Security;
using JetBrains.Annotations;

namespace GalrozaOne.MacOs.Security
{
    /// <summary>
    /// Return true on all, on MacOs
    /// </summary>
    [UsedImplicitly]
    public class NoFirewallProvider : IFirewallProvider
    {
        /// <summary>
        /// Allows the specified rule ID.
        /// </summary>
        /// <param name="ruleID">The rule ID.</param>
        /// <param name="port">The port.</param>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public bool Allow(string ruleID, Assembly assembly, int? port) { return true; }

        /// <summary>
        /// Disallows the specified rule ID.
        /// </summary>
        /// <param name="ruleID">The rule ID.</param>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public bool Disallow(string ruleID, int? port) { return true; }
    }
}
