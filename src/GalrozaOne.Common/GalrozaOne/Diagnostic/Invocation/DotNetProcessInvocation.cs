using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic.Invocation;

/// <summary>
/// Invocation of a .NET process.
/// </summary>
public abstract class DotNetProcessInvocation : IEquatable<DotNetProcessInvocation>
{
    /// <summary>
    /// Gets the empty.
    /// </summary>
    /// <value>
    /// The empty.
    /// </value>
    public static readonly DotNetProcessInvocation Empty = new NullProcessInvocation();

    private readonly string _applicationPath;

    private readonly CommandLineArguments _commandLineArguments;

    /// <summary>
    /// Gets the application path.
    /// </summary>
    /// <value>
    /// The application path.
    /// </value>
    public string ApplicationPath => _applicationPath;

    /// <summary>
    /// Gets the command line arguments.
    /// </summary>
    /// <value>
    /// The command line arguments.
    /// </value>
    public CommandLineArguments Arguments => _commandLineArguments;

    /// <summary>
    /// Gets the full command.
    /// </summary>
    /// <value>
    /// The full command.
    /// </value>
    public string FullCommand => QuotedPath(ProcessPath) + " " + ProcessArgumentsLine.Line;

    /// <summary>
    /// Gets the process path.
    /// </summary>
    /// <value>
    /// The process path.
    /// </value>
    public abstract string ProcessPath { get; }

    /// <summary>
    /// Gets the process line argument.
    /// </summary>
    /// <value>
    /// The process line argument.
    /// </value>
    public CommandLineArguments ProcessArgumentsLine => CommandLineArguments.FromArguments(ProcessArguments);

    /// <summary>
    /// Gets the process arguments.
    /// </summary>
    /// <value>
    /// The process arguments.
    /// </value>
    protected abstract IEnumerable<string> ProcessArguments { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DotNetProcessInvocation"/> class.
    /// </summary>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="commandLineArguments">The command line arguments.</param>
    protected DotNetProcessInvocation(string applicationPath, CommandLineArguments commandLineArguments)
    {
        // The path is kept exactly as given. Extension changes happen only when comparing, through
        // AsExe and AsDll.
        _applicationPath = applicationPath;
        _commandLineArguments = commandLineArguments;
    }

    /// <summary>
    /// Creates a <see cref="DotNetProcessInvocation" /> instance.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation Create(Assembly assembly, params string[] arguments)
        => Create(assembly.Location, CommandLineArguments.FromArguments(arguments));

    /// <summary>
    /// Creates a <see cref="DotNetProcessInvocation" /> instance.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="commandLineArguments">The command line arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation Create(Assembly assembly, CommandLineArguments commandLineArguments)
        => Create(assembly.Location, commandLineArguments);

    /// <summary>
    /// Creates a <see cref="DotNetProcessInvocation" /> instance.
    /// </summary>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="commandLineArguments">The arguments, passed to Main.</param>
    /// <param name="useStub">if set to <c>true</c> then use stub, i.e. start dotnet on resulting file; otherwise starts files itself.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation Create(string applicationPath, CommandLineArguments? commandLineArguments = null, bool? useStub = null)
    {
        // A null argument list is treated as an empty one, so subclasses never receive null.
        commandLineArguments ??= CommandLineArguments.Empty;

        // With no explicit choice, only 64-bit Windows launches the application file itself; every
        // other platform or architecture goes through the runtime host.
        if (useStub ?? !IsWin64)
            return new ManagedProcessInvocation(applicationPath, commandLineArguments);

        return new ApplicationProcessInvocation(applicationPath, commandLineArguments);
    }

    /// <summary>
    /// Both the kernel and the process architecture must match, so a 32-bit process on 64-bit
    /// Windows still counts as not Win64.
    /// </summary>
    private static bool IsWin64 => PlatformProvider.Kernel == OSKernelType.Win32 && RuntimeInformation.ProcessArchitecture == Architecture.X64;

    /// <summary>
    /// Creates a .NET process invocation that will be called as a subprocess.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation CreateAsSubProcess(Assembly assembly, params string[] arguments)
        => CreateAsSubProcess(assembly.Location, CommandLineArguments.FromArguments(arguments));

    /// <summary>
    /// Creates a .NET process invocation that will be called as a subprocess.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="commandLineArguments">The command line arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation CreateAsSubProcess(Assembly assembly, CommandLineArguments commandLineArguments)
        => CreateAsSubProcess(assembly.Location, commandLineArguments);

    /// <summary>
    /// Creates a .NET process invocation that will be called as a subprocess.
    /// </summary>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="commandLineArguments">The arguments, passed to Main.</param>
    /// <param name="useStub">if set to <c>true</c> then use stub, i.e. start dotnet on resulting file; otherwise starts files itself.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation CreateAsSubProcess(string applicationPath, CommandLineArguments? commandLineArguments = null, bool? useStub = null)
    {
        // A null argument list is treated as an empty one here too.
        commandLineArguments ??= CommandLineArguments.Empty;

        // Same platform rule as in Create, but the host-based case builds a DotNetFigletDriver
        // instead of a ManagedProcessInvocation.
        if (useStub ?? !IsWin64)
            return new DotNetFigletDriver(applicationPath, commandLineArguments);

        return new ApplicationProcessInvocation(applicationPath, commandLineArguments);
    }

    /// <summary>
    /// Creates from command line.
    /// This can be used for calling sub processes, e.g. for self-update process, with service control.
    /// </summary>
    /// <param name="commandLineArguments">The command line arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation FromCommandLine(CommandLineArguments commandLineArguments)
    {
        // An empty argument list gives the empty invocation instead of an error.
        var args = commandLineArguments.Arguments;
        if (args.Count == 0)
            return Empty;
        // When the first argument is the runtime host, the second is the application and the rest
        // belong to it, and the host launch is forced. Otherwise the first argument is the
        // application and a direct launch is forced.
        if (Runtime.IsDotNet(args[0]))
        {
            var applicationPath = args.ElementAtOrDefault(1);
            // The host was named with no application after it, so there is nothing to launch.
            if (applicationPath == null)
                return Empty;
            return Create(applicationPath, CommandLineArgumentsBuilder.Create(args.Skip(2).ToArray()), true);
        }
        else
        {
            var applicationPath = args[0];
            return Create(applicationPath, CommandLineArgumentsBuilder.Create(args.Skip(1).ToArray()), false);
        }
    }

    /// <summary>
    /// Creates from command line string and arguments.
    /// This can be used for calling sub processes, e.g. for self-update process, with service control.
    /// </summary>
    /// <param name="applicationOrStub">The application or stub.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns></returns>
    public static DotNetProcessInvocation FromCommandLine(string? applicationOrStub, CommandLineArguments arguments)
    {
        // With no application or host given, the first argument is taken as the target, and an
        // empty list gives the empty invocation.
        if (applicationOrStub.IsNullOrEmpty())
        {
            return arguments.Arguments.Count == 0 ?
                Empty : FromCommandLine(arguments);
        }

        // The application or host is put in front of the arguments, so the combined line is parsed
        // by the overload above.
        return FromCommandLine(CommandLineArguments.FromArguments(applicationOrStub) + arguments);
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public Process Start() => Process.Start(CreateProcessStartInfo());

    /// <summary>
    /// The arguments go in as one pre-built line, not as a list, so the quoting done by
    /// CommandLineArguments is what the child process parses.
    /// </summary>
    private ProcessStartInfo CreateProcessStartInfo() => new ProcessStartInfo(ProcessPath, ProcessArgumentsLine.Arguments);

    /// <summary>
    /// Determines whether given assembly path is the same as the one that should be called by this process.
    /// This is useful when restarting from another assembly and test is it is needed.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="compareNameOnly">if set to <c>true</c> compare name only, not the path.</param>
    /// <returns>
    ///   <c>true</c> if the specified assembly is same as process invocation; otherwise, <c>false</c>.
    /// </returns>
    public bool IsPathEqual(Assembly assembly, bool compareNameOnly = false)
    {
        var path = assembly.Location;
        // Both the .exe and the .dll form of the application path are tried, so an assembly
        // matches whichever file the invocation was built from.
        return PathEqual(AsExe(ApplicationPath), path, compareNameOnly) || PathEqual(AsDll(ApplicationPath), path, compareNameOnly);
    }

    /// <summary>
    /// The comparison ignores case in both modes. In name-only mode a null path gives a null file
    /// name.
    /// </summary>
    private static bool PathEqual(string? a, string b, bool nameOnly) =>
        !nameOnly ? a.NoCaseEquals(b) :
            Path.GetFileName(a).NoCaseEquals(Path.GetFileName(b));

    /// <summary>
    /// Set the extension to given value.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="extension">The extension.</param>
    protected static string? WithExtension(string? path, string? extension)
    {
        if (path == null)
            return null;
        if (path.EndsWith(extension!, StringComparison.OrdinalIgnoreCase))
            return path;
        var p = path;
        // Strips the current extension and appends the new one, e.g. "app.dll" to "app.exe" and
        // "app" to "app.exe". A path already ending with the extension, in any case, is returned
        // unchanged.
        return p[..^Path.GetExtension(path).Length] + extension;
    }

    /// <summary>
    /// Makes sure the given path is an exe.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    protected static string? AsExe(string? path) => WithExtension(path, ".exe");

    /// <summary>
    /// Makes sure the given path is a dll.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    protected static string? AsDll(string? path) => WithExtension(path, ".dll");

    private static string QuotedPath(string a) => Quote(a, "\"", " ");

    private static string Quote(string a, string q, string s, bool dq = true)
    {
        // A value that already starts and ends with the quote is returned as is, so quoting twice
        // gives the same text.
        if (a.StartsWith(q) && a.EndsWith(q))
            return a;
        // Inner quotes are doubled before wrapping, e.g. a"b becomes a""b.
        if (dq)
            a = a.Replace(q, q + q);
        // Wraps the value in quotes when it contains the separator or is empty, so an empty path
        // still shows up as an argument. For example, "C:\My App\a.exe" becomes "\"C:\My
        // App\a.exe\"".
        return a.Contains(s) || a.Length == 0 ? (q + a + q) : a;
    }

    /// <summary>
    /// Determines whether the specified <see cref="DotNetProcessInvocation" />, is equal to this instance.
    /// </summary>
    /// <param name="processInvocation">The processInvocation to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="DotNetProcessInvocation" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(DotNetProcessInvocation? processInvocation)
    {
        if (processInvocation is null)
            return false;
        // Paths are compared with exact, case-sensitive string equality, unlike IsPathEqual, so
        // two invocations of the same file written in different case are not equal.
        if (ApplicationPath == processInvocation.ApplicationPath)
            return Arguments == processInvocation.Arguments;
        return false;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public sealed override bool Equals(object? obj) => Equals(obj as DotNetProcessInvocation);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public sealed override int GetHashCode() => ApplicationPath.GetSafeHashCode() ^ Arguments.GetHashCode();

    /// <summary>
    /// Implements the ==.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(DotNetProcessInvocation? a, DotNetProcessInvocation? b)
    {
        // Two null references are equal. A null on the left and an instance on the right are never
        // equal.
        return a is null ? b is null : a.Equals(b);
    }

    /// <summary>
    /// Implements the !=.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(DotNetProcessInvocation? a, DotNetProcessInvocation? b) => !(a == b);
}
