#region Using directives

using GalrozaOne.IO.Process;
using System.IO;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Utility;
using GalrozaOne.Log;
using GalrozaOne.Security;
using JetBrains.Annotations;
using System.Reflection;

#endregion

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Linux.Security
{
    /// <summary>
    /// A singleton to manages firewall rules on Linux
    /// </summary>
    [UsedImplicitly]
    public class LinuxFirewallProvider : IFirewallProvider
    {
        /// <summary>
        /// Ensures that the port is open 
        /// (in a firewall configuration)
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="ruleID">The rule ID to modify.</param>
        /// <param name="assembly">The assembly to open port for.</param>
        /// <returns>
        /// whether allow does something useful
        /// </returns>
        public bool Allow(string ruleID, Assembly assembly, int? port)
        {
            // Null means nothing was attempted (no firewall-cmd or no port), which is reported as
            // success.
            return FirewallControl(port, add: true) ?? true;
        }

        /// <summary>
        /// Ensures that the port is not open anymore
        /// (in a firewall configuration)
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="ruleID">The rule ID to modify.</param>
        /// <returns>
        /// whether disallow does something useful
        /// </returns>
        public bool Disallow(string ruleID, int? port)
        {
            return FirewallControl(port, add: false) ?? true;
        }

        /// <summary>
        /// Controls the firewall.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="add">if set to <c>true</c> [add].</param>
        /// <returns></returns>
        private bool? FirewallControl(int? port, bool add)
        {
            // Without firewall-cmd installed there is no firewall to manage, so the call does
            // nothing.
            if (!File.Exists("/usr/bin/firewall-cmd"))
                return null;
            if (!port.HasValue)
                return null;
            // Removing the port first keeps a repeated add from failing on an existing rule; the
            // removal result is ignored.
            if (add)
                FirewallControl(port: port, add: false);
            var arg = add ? "add-port" : "remove-port";
            // Only TCP is handled, for example "--add-port=8080/tcp".
            var commandLine = CommandLineArguments.FromArguments($"--{arg}={port.Value}/tcp");
            var (exitCode, output) = ProcessUtility.Run(@"/usr/bin/firewall-cmd", commandLine, null, ProcessRunOptions.WaitForExit);
            Log9.WriteDebug($"Firewall result={exitCode}, output={output}, command={commandLine.Line}");
            // Any non-zero exit code counts as failure.
            return exitCode == 0;
        }
    }
}
