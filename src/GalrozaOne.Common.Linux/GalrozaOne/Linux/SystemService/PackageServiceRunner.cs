/*
 * Base daemon runner that finds its bin and package directories from the location of the assembly
 * that holds this class.
 */
using System.Reflection;
using System.Security.Cryptography;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.SystemService;
using GalrozaOne.Unix.SystemService;

namespace GalrozaOne.Linux.SystemService;

public abstract class PackageServiceRunner : DaemonServiceRunner
{
    public abstract override string ServiceName { get; }

    protected string BinDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// One level above the bin directory: for /opt/pkg/bin this gives /opt/pkg, and
    /// PackageDirectoryName gives pkg.
    /// </summary>
    protected string PackageDirectory => Path.GetDirectoryName(this.BinDirectory)!;

    protected string PackageDirectoryName => Path.GetFileName(this.PackageDirectory);
}
