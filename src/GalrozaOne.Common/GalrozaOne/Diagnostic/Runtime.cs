using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.Process;
using GalrozaOne.Information.Platform;
using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// Runtime helpers
/// </summary>
public static class Runtime
{
	/// <summary>
	/// Cached after the first read; lazy init via ??= is not synchronized, so concurrent first
	/// calls may each query the provider, and a null result is queried again next time.
	/// </summary>
	private static string _dotNetPath;
	private static string _dotNetAsSubProcessPath;

	/// <summary>
	/// Gets the path to dotNet runtime.
	/// </summary>
	/// <value>
	/// The dot net path.
	/// </value>
	public static string DotNetPath => _dotNetPath ??= PlatformProvider.GetImplementation<IRuntimeProvider>().GetDotNetPath(false);

	/// <summary>
	/// Gets the path to dotNet runtime as subprocess.
	/// </summary>
	/// <value>
	/// The dot net as sub process path.
	/// </value>
	public static string DotNetAsSubProcessPath => _dotNetAsSubProcessPath ??= PlatformProvider.GetImplementation<IRuntimeProvider>().GetDotNetPath(true);

	/// <summary>
	/// Trims the path of a given command line.
	/// </summary>
	/// <param name="cmd">The command.</param>
	/// <param name="runtimeStub">The runtime stub.</param>
	/// <returns>Trimmed command line, or as-is.</returns>
	public static string TrimPath(string cmd, out string runtimeStub)
	{
		// Only the first space-delimited token is tested, so a runtime path containing spaces is
		// never recognised as a stub. Example: "  dotnet app.dll -x" gives stub "dotnet" and
		// returns "app.dll -x".
		var trimmed = cmd.TrimStart();
		var p = trimmed.IndexOf(' ');
		if (p < 0)
		{
			runtimeStub = null;
			return trimmed;
		}

		var commandPath = trimmed.Substring(0, p);
		if (IsDotNet(commandPath))
		{
			runtimeStub = commandPath;
			return trimmed.Substring(p + 1).TrimStart();
		}

		runtimeStub = null;
		return trimmed;
	}

	/// <summary>
	/// Determines whether specified stub is dotnet.
	/// </summary>
	/// <param name="stub">The stub.</param>
	/// <returns>
	///   <c>true</c> if the specified stub is dotnet; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsDotNet(string stub) => Path.GetFileNameWithoutExtension(stub.Split('/').Last()) switch
	{
		"dotnet" or // dotnet
		"mono" => true, // for linux
		_ => false
	};

	/// <summary>
	/// Gets the dot net runtime versions.
	/// </summary>
	/// <returns></returns>
	public static IReadOnlyList<DotNetRuntimeVersion> GetDotNetRuntimeVersions()
	{
		// Up to three attempts; a non-zero exit or output with no parsable runtime line both count
		// as a failed attempt.
		for (var i = 0; i < 3; i++)
		{
			var processExit = ProcessUtility.Run(DotNetPath, (CommandLineArguments)"--list-runtimes");
			if (processExit.Item1 != 0)
				continue;

			var dotNetVersionsText = processExit.Item2;
			var versions = dotNetVersionsText.SplitLines()
				.Select(l => new { line = l, version = DotNetRuntimeVersion.TryParse(l) })
				.Where(lv => lv.version != null)
				.Select(lv => lv.version)
				.List();
			if (versions.Count > 0)
				return versions;
		}

		// Reached only when all three attempts failed, so callers never get an empty list.
		throw new IOException("Can’t get dotnet versions");
	}
}
