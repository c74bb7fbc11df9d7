using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// Native content of a system process.
/// </summary>
public class RuntimeProcess
{
	private readonly int _id;
	private readonly string _processPath;
	private readonly string _processName;
	private readonly string[] _arguments;

	/// <summary>
	/// Initializes a new instance of the <see cref="RuntimeProcess" /> class.
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <param name="processPath">The process path.</param>
	/// <param name="arguments">The arguments.</param>
	private RuntimeProcess(int id, string processPath, IEnumerable<string> arguments)
	{
		_id = id;
		_processPath = processPath;
		_processName = Path.GetFileNameWithoutExtension(processPath);
		_arguments = arguments.ToArray();
	}

	/// <summary>
	/// Gets the identifier.
	/// </summary>
	/// <value>
	/// The identifier.
	/// </value>
	public int ID => _id;

	/// <summary>
	/// Gets the process path.
	/// </summary>
	/// <value>
	/// The process path.
	/// </value>
	public string ProcessPath => _processPath;

	/// <summary>
	/// Gets the name of the process.
	/// </summary>
	/// <value>
	/// The name of the process.
	/// </value>
	public string ProcessName => _processName;

	/// <summary>
	/// Gets the arguments.
	/// </summary>
	/// <value>
	/// The arguments.
	/// </value>
	public string[] Arguments => _arguments;

	/// <summary>
	/// Tries the create.
	/// </summary>
	/// <param name="rawCmdLine">The raw command line.</param>
	/// <param name="literalPid">The literal pid.</param>
	public static RuntimeProcess TryCreate(string rawCmdLine, string literalPid)
	{
		// Expects a NUL-separated command line; empty entries are dropped, so consecutive or
		// trailing NULs do not produce empty arguments.
		var cmdParts = rawCmdLine.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
		if (cmdParts.Length == 0)
			return null;
		var command = Path.GetFileName(cmdParts[0]);
		// A PID that does not parse as an int yields null rather than an exception.
		if (!int.TryParse(literalPid, out var pid))
			return null;
		return TryCreate(command, cmdParts, pid);
	}

	private static RuntimeProcess TryCreate(string command, string[] cmdParts, int pid)
	{
		// Only processes launched through dotnet or mono qualify, and at least the hosted
		// application must follow the runtime.
		if (!Runtime.IsDotNet(command) || cmdParts.Length < 2)
			return null;
		var args = cmdParts.Skip(1).ToList();
		// The first argument after the runtime is taken as the process path, so ProcessName comes
		// from the hosted application, not from dotnet. Example: "dotnet\0svc.dll\0-q" gives path
		// "svc.dll", name "svc", arguments ["-q"].
		var app = args[0];
		return new RuntimeProcess(pid, app, args.Skip(1));
	}
}
