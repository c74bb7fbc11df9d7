using System.Diagnostics;
using System.Runtime.CompilerServices;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using GalrozaOne.Text;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// A provider for processes
/// </summary>
public abstract class ProcessProvider : IProcessProvider
{
	/// <summary>
	/// Gets the current instance.
	/// </summary>
	/// <value>The instance.</value>
	public static IProcessProvider Instance => PlatformProvider.GetImplementation<IProcessProvider>();

	/// <summary>
	/// Gets a value indicating whether this instance can run detached.
	/// </summary>
	/// <value><c>true</c> if this instance can run detached; otherwise, <c>false</c>.</value>
	public abstract bool CanRunDetached { get; }

	/// <summary>
	/// Determines whether a process ID exists
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <returns><c>true</c> if exists, <c>false</c> otherwise</returns>
	public abstract bool Exists(int id);

	/// <summary>
	/// Finds a process by its ID
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <returns>process</returns>
	public abstract SystemProcess Find(int id);

	/// <summary>
	/// Gets a process by its name.
	/// </summary>
	/// <param name="processName">Name of the process.</param>
	/// <returns>process provider. This one is registered for current process, and can be canceled</returns>
	public abstract IEnumerable<SystemProcess> GetByName(string processName);

	/// <summary>
	/// Gets file system for processes
	/// </summary>
	/// <value>The file system.</value>
	protected static IFileSystem9 FileSystem => UnifiedFileSystem9.Local;

	/// <summary>
	/// Gets the PID collection entry path.
	/// </summary>
	/// <returns>path</returns>
	private static EntryPath GetPidDirectoryPath()
		=> FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetFastTempDirectory() / "pid";

	/// <summary>
	/// Declares the current process as running.
	/// </summary>
	/// <returns>disposable, that you must dispose at the end of process</returns>
	public IDisposable Running()
	{
		// Registration is keyed by the current process ID, so a second call in the same process
		// targets the same entry.
		var currentProcess = Process.GetCurrentProcess();
		var pidDirectoryPath = GetPidDirectoryPath();
		var pidPath = pidDirectoryPath / currentProcess.Id.ToString();
		// The file is named after the PID and also holds it on its first line, which is the only
		// thing LoadProcess reads back.
		using (var writer = new StreamWriter(FileSystem.Create(pidPath), Encodings.UTF8NoBom))
			writer.WriteLine(currentProcess.Id);
		// Disposing removes this entry; if the process ends without disposing, the entry stays
		// until GetRunning finds it stale.
		return Utility.Disposable.Create<EntryPath>(RemovePidEntry, pidPath);
	}

	/// <summary>
	/// Removes a registered process entry, then its parent directory when possible.
	/// </summary>
	private static void RemovePidEntry(EntryPath path)
	{
		// The parent directory is only attempted after this entry was actually removed; removing
		// the directory is expected to fail while other processes still have entries in it.
		if (!FileSystem.TryRemove(path))
			return;
		var parent = path.GetParent();
		FileSystem.TryRemove(parent);
	}

	/// <summary>
	/// Gets the processes running, registered with <see cref="Running"/>.
	/// </summary>
	public IEnumerable<SystemProcess> GetRunning()
	{
		var pidDirectoryPath = GetPidDirectoryPath();
		if (!FileSystem.Exists(pidDirectoryPath))
			yield break;

		// The child list is copied with ToArray before the loop, because stale entries are removed
		// from the same directory while it is being iterated.
		foreach (var item in FileSystem.GetChildren(pidDirectoryPath).ToArray()
			.Where(p => FileSystem.GetLatestVersions(p)?.FirstOrDefault() is { IsDirectory: false }))
		{
			var process = LoadProcess(item);
			if (process == null)
			{
				// An entry that cannot be read, is empty, does not parse or whose process cannot
				// be found is treated as stale and deleted, so later calls skip it.
				RemovePidEntry(item);
				continue;
			}

			// check if process still exists, for this process provider
			yield return process;
		}
	}

	/// <summary>
	/// Creates a process from a collection file name.
	/// </summary>
	/// <param name="path">The path.</param>
	/// <returns>process or null if not applicable</returns>
	private SystemProcess? LoadProcess(EntryPath path)
	{
		try
		{
			using (var reader = new StreamReader(FileSystem.Open(path)))
			{
				var line = reader.ReadLine();
				if (line == null)
					return null;
				// A non-numeric or out-of-range line throws here and is caught below, giving null.
				var pid = int.Parse(line);
				return Find(pid);
			}
		}
		catch
		{
			// ignore
			return null;
		}
	}

	/// <summary>
	/// Gets .Net processes with specified name.
	/// </summary>
	/// <param name="processName">Name of the process.</param>
	/// <returns>processes with name</returns>
	protected virtual IEnumerable<Process> GetProcessesByName(string processName)
		=> GetDirectProcessesByName(processName)
			.Concat(GetDotNetProcessesByName(processName))
			.GroupBy(p => p.Id)
			.Select(g => g.First());

	/// <summary>
	/// Gets the direct processes by name.
	/// </summary>
	/// <param name="processName">Name of the process.</param>
	/// <returns>native and .Net processes</returns>
	protected static IEnumerable<Process> GetDirectProcessesByName(string processName)
		=> Process.GetProcessesByName(processName);

	/// <summary>
	/// Gets .Net processes with specified name.
	/// </summary>
	/// <param name="processName">Name of the process.</param>
	/// <returns>processes with name</returns>
	protected static IEnumerable<Process> GetDotNetProcessesByName(string processName)
	{ 
		foreach (var p in Process.GetProcessesByName("dotnet"))
		{
			// The first non-system module of a dotnet host process is taken as the application,
			// for example "MyApp.dll" matches the name "MyApp".
			foreach (var m in GetModules(p).Where(m => !IsSystemModule(m)).Take(1))
			{
				if (Path.GetFileNameWithoutExtension(m.FileName) == processName)
					yield return p;
			}
		}
	}

	/// <summary>
	/// Determines whether a module belongs to the runtime or to the system.
	/// </summary>
	/// <param name="m">The module.</param>
	/// <returns><c>true</c> if runtime or system module</returns>
	private static bool IsSystemModule(ProcessModule?  m)
	{ 
		// A module without a file name is counted as system, so it is never taken as the
		// application module.
		if (m?.FileName == null)
			return true;

		var dotNetDirectory = Path.GetDirectoryName(Runtime.DotNetPath);
		// The trailing backslash keeps a sibling folder that shares the prefix from matching;
		// these checks rely on Windows path separators.
		if (m.FileName.StartsWith(dotNetDirectory + "\\", StringComparison.OrdinalIgnoreCase))
			return true;
		var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
		// this is minimal
		if (m.FileName.StartsWith(windows + "\\", StringComparison.OrdinalIgnoreCase))
			return true;

		return false;
	}

	/// <summary>
	/// Gets process modules. No error.
	/// </summary>
	/// <param name="p">The process.</param>
	/// <returns>modules</returns>
	private static IEnumerable<ProcessModule> GetModules(Process p)
	{
		try
		{ 
			// Reading modules can throw, for example for processes that have exited or cannot be
			// accessed; such processes then yield no modules and are skipped.
			return p.Modules.Cast<ProcessModule>();
		}
		catch
		{
		}

		return Array.Empty<ProcessModule>();
	}

	/// <summary>
	/// Gets the native identifier of the current thread.
	/// </summary>
	/// <returns>native thread ID</returns>
	public abstract int GetNativeCurrentThreadID();

	/// <summary>
	/// Runs a process detached from current process.
	/// </summary>
	/// <param name="applicationPath">The application path.</param>
	/// <param name="arguments">The arguments.</param>
	public abstract void RunDetached(string applicationPath, CommandLineArguments arguments);
}
