/*
 * Numbers four target kinds from 1, leaving zero unnamed; each Description attribute gives the
 * text a member is written as.
 */
using System.ComponentModel;

namespace GalrozaOne.Core.Log;

public enum Event9Target
{
    [Description("online")]
    Online = 1,
    [Description("local-replication")]
    LocalReplication = 2,
    [Description("disk-first-backup")]
    DiskFirstBackup = 3,
    [Description("server-extraction")]
    ServerExtraction = 4,
}
