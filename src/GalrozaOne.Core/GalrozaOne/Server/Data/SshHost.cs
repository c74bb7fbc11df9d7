/*
 * A settable holder for the port and target account of an SSH host.
 */
using System.ComponentModel;

namespace GalrozaOne.Server.Data;

public class SshHost
{
    [Description("The port to be used")]
    public int Port { get; set; }
    [Description("The target account to be used")]
    public string Account { get; set; }
}
