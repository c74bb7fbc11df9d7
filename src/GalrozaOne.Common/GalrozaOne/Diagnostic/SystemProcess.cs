using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalrozaOne.Information.Platform;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Diagnostic;

/// <summary>
/// Interface for subprocess.
/// </summary>
public abstract class SystemProcess
{
	private readonly int _id;

	/// <summary>
	/// Gets the identifier.
	/// </summary>
	/// <value>
	/// The identifier.
	/// </value>
	public int ID => _id;

	/// <summary>
	/// Kills the specified force.
	/// </summary>
	/// <param name="force">if set to <c>true</c> [force].</param>
	public abstract void Kill(bool force);

	/// <summary>
	/// Gets a value indicating whether this instance has exited.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance has exited; otherwise, <c>false</c>.
	/// </value>
	public abstract bool HasExited { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="SystemProcess"/> class.
	/// </summary>
	/// <param name="id">The identifier.</param>
	protected SystemProcess(int id)
	{
		_id = id;
	}

	/// <summary>
	/// Waits the specified process until kill.
	/// </summary>
	/// <param name="processTermination">The process termination.</param>
	/// <exception cref="System.InvalidOperationException"></exception>
	public void WaitKill(ProcessTermination processTermination)
	{
		if (!SafeWaitKill(processTermination))
			throw new InvalidOperationException();
	}

	/// <summary>
	/// Safes the wait kill.
	/// </summary>
	/// <param name="processTermination">The process termination.</param>
	/// <returns>True if the process was killed (or had already exited).</returns>
	public bool SafeWaitKill(ProcessTermination processTermination)
	{
		// Polite attempts come first and a forced kill last, so the process gets a chance to shut
		// down before being forced.
		foreach (var (force, waitSlice) in Termination(processTermination))
		{
			Kill(force);
			// Polls HasExited every 100 ms for at most one slice; the following check decides,
			// since the sleep may end on timeout.
			Fiber.SleepUntil(() => HasExited, UnitsUtility.Milliseconds(100), waitSlice);
			if (HasExited)
				return true;
		}

		return false;
	}

	private static IEnumerable<(bool force, TimeSpan waitSlice)> Termination(ProcessTermination processTermination)
	{
		// The polite attempt count is Wait divided by WaitSlice, rounded up: Wait 5 s with
		// WaitSlice 2 s gives three attempts. A zero Wait gives none, and a zero or negative
		// WaitSlice with a positive Wait never ends.
		for (var totalTime = TimeSpan.Zero; totalTime < processTermination.Wait; totalTime += processTermination.WaitSlice)
			yield return (false, processTermination.WaitSlice);
		// Without Force only polite attempts are made, and SafeWaitKill can return false while the
		// process still runs.
		if (processTermination.Force)
			yield return (true, processTermination.WaitSlice);
	}

	/// <summary>
	/// Gets a process as a running .net <see cref="Process"/>, or null if not possible.
	/// </summary>
	/// <returns></returns>
	public Process GetAsChildProcess()
	{
		// Any failure, such as the process having exited or access being denied, yields null
		// instead of throwing.
		try
		{
			return Process.GetProcessById(ID);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Monitors running processes.
	/// </summary>
	/// <returns></returns>
	public static IDisposable Running() => PlatformProvider.GetImplementation<IProcessProvider>().Running();

	/// <summary>
	/// Gets the running processes.
	/// </summary>
	/// <returns></returns>
	public static IEnumerable<SystemProcess> GetRunning() => PlatformProvider.GetImplementation<IProcessProvider>().GetRunning();

	/// <summary>
	/// Finds the process identified by its id.
	/// </summary>
	/// <param name="id">The identifier.</param>
	/// <returns></returns>
	public static SystemProcess Find(int id) => PlatformProvider.GetImplementation<IProcessProvider>().Find(id);

	/// <summary>
	/// Gets the processes from its name.
	/// </summary>
	/// <param name="processName">Name of the process.</param>
	/// <returns></returns>
	public static IEnumerable<SystemProcess> GetByName(string processName) => PlatformProvider.GetImplementation<IProcessProvider>().GetByName(processName);
}
