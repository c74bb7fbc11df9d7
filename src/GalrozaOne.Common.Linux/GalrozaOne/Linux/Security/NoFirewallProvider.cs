/*
 * Satisfies the firewall interface without touching any firewall: both calls ignore their
 * arguments and report success.
 */
using System.Reflection;
using GalrozaOne.Security;

namespace GalrozaOne.Linux.Security
{
    public class NoFirewallProvider : IFirewallProvider
    {
        public bool Allow(string ruleID, Assembly assembly, int? port) => true;
        public bool Disallow(string ruleID, int? port) => true;
    }
}
