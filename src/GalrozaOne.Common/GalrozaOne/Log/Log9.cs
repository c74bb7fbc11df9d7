using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using GalrozaOne.Collections;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Log;

/// <summary>
/// Log Utility class.
/// </summary>
public static class Log9
{
	/// <summary>
	/// Each thread gets its own independent copy of this value.
	/// </summary>
	[ThreadStatic]
	private static int LogDepth;

	/// <summary>
	/// Gets the writers.
	/// </summary>
	/// <value>
	/// The writers.
	/// </value>
	public static IEnumerable<ILog9Writer> Writers => Writer9s;

	/// <summary>
	/// Gets the registered writers.
	/// </summary>
	/// <value>
	/// The writers.
	/// </value>
	private static WriterList Writer9s =>
		FiberContext.GetOrCreate("Log9.Writers",
			() =>
			{
				// Only the first access in a context runs this factory. It builds the default
				// writer set for that context, stored before the warning below goes through it.
				var writers = new WriterList();
				FiberContext.Current["Log9.Writers"] = writers;
				// at this time, we should not have initialized Log9 consoles
				if (!Fiber.Current.IsMain)
					// ReSharper disable once FormatStringProblem
					WriteWarning($"Initializing Log9 default writers from a non-main thread");
				return writers;
			});

	/// <summary>
	/// Interceptors are stored per context in a cloneable list, so a child context can start with
	/// its own copy of the parent's handlers.
	/// </summary>
	private static List<EventHandler<Log9EventArgs>> OnWrite =>
		FiberContext.GetOrCreate<CloneableList<EventHandler<Log9EventArgs>>>("Log9.OnWrite");

	/// <summary>
	/// These handlers run before any writer sees the entry. They can inspect the entry or swap it
	/// for a different one.
	/// </summary>
	public static event EventHandler<Log9EventArgs> Writing
	{
		add => OnWrite.Add(value);
		remove => OnWrite.Remove(value);
	}

	#region Simple methods
	/// <summary>
	/// Writes a low debug message
	/// </summary>
	/// <param name="format">The message.</param>
	/// <param name="arguments">The parameters.</param>
	[StringFormatMethod("format")]
	public static void WriteLowDebug(object format, params object[] arguments) => Write(Log9Level.LowDebug, format, arguments);

	/// <summary>
	/// Writes a low debug message
	/// </summary>
	/// <param name="format">The comment.</param>
	public static void WriteLowDebug(FormattableString format) => Write(Log9Level.LowDebug, format);

	/// <summary>
	/// Writes a debug message
	/// </summary>
	/// <param name="format">The message.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void WriteDebug(object format, params object[] arguments) => Write(Log9Level.Debug, format, arguments);

	/// <summary>
	/// Writes a debug message
	/// </summary>
	/// <param name="format">The comment.</param>
	public static void WriteDebug(FormattableString format) => Write(Log9Level.Debug, format);

	/// <summary>
	/// Writes an information message
	/// </summary>
	/// <param name="format">The message.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void Write(object format, params object[] arguments) =>
		Write(Log9Level.Information, format, arguments);

	/// <summary>
	/// Writes an information message
	/// </summary>
	/// <param name="format">The comment.</param>
	public static void Write(FormattableString format) => Write(Log9Level.Information, format);

	/// <summary>
	/// Writes the specified log9 entry.
	/// </summary>
	/// <param name="log9Entry">The log9 entry</param>
	/// <param name="comment">The comment.</param>
	public static void Write(Log9Entry log9Entry, FormattableString comment)
		=> Write(log9Entry.WithValue(new FormattedLiteralValue(comment.Format, comment.GetArguments()), ".comment"));

	/// <summary>
	/// Writes the specified log9 entry.
	/// </summary>
	/// <param name="log9Entry">The log9 entry</param>
	/// <param name="comment">The comment.</param>
	public static void Write(Log9Entry log9Entry, object comment)
		=> Write(log9Entry.WithValue(new FormattedLiteralValue(comment.ToString(), Array.Empty<object>()), ".comment"));
	#endregion

	#region Standard methods
	/// <summary>
	/// Writes an information message
	/// </summary>
	/// <param name="level">The Log 9 level.</param>
	/// <param name="format">The message.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void Write(Log9Level level, object format, params object[] arguments) =>
		Write(new Log9Entry(Event9.Log, level, default, Log9Group.Current, new FormattedLiteralValue(format.ToString()!, arguments)));

	/// <summary>
	/// Writes a message.
	/// </summary>
	/// <param name="level">The level.</param>
	/// <param name="comment">The comment.</param>
	public static void Write(Log9Level level, FormattableString comment) =>
		Write(new Log9Entry(Event9.Log, level, default, Log9Group.Current, 
			new FormattedLiteralValue(comment.Format, comment.GetArguments())));
	#endregion

	#region Write Entries
	/// <summary>
	/// Writes the specified event.
	/// </summary>
	/// <param name="event">The event.</param>
	/// <param name="group">The group.</param>
	/// <param name="value">The value .</param>
	/// <param name="level">The level.</param>
	/// <param name="kind">The kind.</param>
	public static void Write(Log9Event @event, Log9Group group, AnyValue? value = null
		, Log9Level level = Log9Level.Default, Log9Kind kind = default)
		=> Write(new Log9Entry(@event, level, kind, group, value));

	/// <summary>
	/// Writes the specified event.
	/// </summary>
	/// <param name="event">The event.</param>
	/// <param name="group">The group.</param>
	/// <param name="values">The values .</param>
	/// <param name="level">The level.</param>
	/// <param name="kind">The kind.</param>
	public static void Write(Log9Event @event, Log9Group group, IReadOnlyDictionary<string, AnyValue> values
		, Log9Level level = Log9Level.Default, Log9Kind kind = default)
		=> Write(new Log9Entry(@event, level, kind, group, values));

	/// <summary>
	/// Writes the specified event.
	/// </summary>
	/// <param name="entry">The event.</param>
	public static void Write(Log9Entry entry)
		=> WriteLog9Entry(OnWriting(entry));

	/// <summary>
	/// Writes the specified event descriptor.
	/// </summary>
	/// <param name="event">The event.</param>
	/// <param name="value">The value .</param>
	public static void Write(Log9EventDescriptor @event, AnyValue? value = null) => 
		Write(@event: @event, group: Log9Group.Current, value: value, level: @event.Level, kind: default);

	/// <summary>
	/// Writes the specified event descriptor.
	/// </summary>
	/// <param name="warning">If set to <c>true</c> [warning].</param>
	/// <param name="message">The message.</param>
	public static void Write(bool warning, string message)
	{
		// If the flag is true the message goes out at Warning level. If it is false it goes out at
		// Information level.
		if (warning)
			WriteWarning(message);
		else
			Write(message);
	}

	/// <summary>
	/// Writes the warning.
	/// </summary>
	/// <param name="format">The format.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void WriteWarning(object format, params object[] arguments) => Write(Log9Level.Warning, format, arguments);

	/// <summary>
	/// Writes the warning.
	/// </summary>
	/// <param name="format">The format.</param>
	public static void WriteWarning(FormattableString format) => Write(Log9Level.Warning, format);

	/// <summary>
	/// Writes the error.
	/// </summary>
	/// <param name="format">The format.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void WriteError(object format, params object[] arguments) => Write(Log9Level.Error, format, arguments);

	/// <summary>
	/// Writes the error.
	/// </summary>
	/// <param name="format">The format.</param>
	public static void WriteError(FormattableString format) => Write(Log9Level.Error, format);

	/// <summary>
	/// Writes the system failure.
	/// </summary>
	/// <param name="format">The format.</param>
	/// <param name="arguments">The arguments.</param>
	[StringFormatMethod("format")]
	public static void WriteFailure(object format, params object[] arguments) => Write(Log9Level.SystemFailure, format, arguments);

	/// <summary>
	/// Writes the system failure.
	/// </summary>
	/// <param name="format">The format.</param>
	public static void WriteFailure(FormattableString format) => Write(Log9Level.SystemFailure, format);
	#endregion

	#region Internals
	/// <summary>
	/// Writers are read under a lock on the per-context list, so Register and Unregister cannot
	/// change it while enumeration is in progress.
	/// </summary>
	private static IEnumerable<ILog9Writer> CloneableWriters()
	{
		// The property is read once so that the same list instance is locked, even if the context
		// would hand back another one.
		var writers = Writer9s;
		lock(writers)
			return Writer9s.Read();
	}

	/// <summary>
	/// Interceptors run in the order they subscribed. Each one sees the entry the previous one left
	/// in the args and may replace it. The final entry is the one that gets written.
	/// </summary>
	private static Log9Entry OnWriting(Log9Entry entry)
	{
		var args = new Log9EventArgs { Entry = entry };
		// The list is enumerated directly, so a handler that subscribes or unsubscribes while this
		// loop is running will change the list during enumeration.
		foreach (var e in OnWrite)
			e(null, args);
		return args.Entry;
	}

	/// <summary>
	/// Registers the specified log9 writer.
	/// </summary>
	/// <param name="log9Writer">The log9 writer.</param>
	public static void Register(ILog9Writer log9Writer)
	{
		var writers = Writer9s;
		lock(writers)
			Writer9s.AddWriter(log9Writer);
	}

	/// <summary>
	/// Unregisters the specified log9 writer.
	/// </summary>
	/// <param name="log9Writer">The log9 writer.</param>
	public static void Unregister(ILog9Writer log9Writer)
	{
		var writers = Writer9s;
		lock(writers)
			Writer9s.RemoveWriter(log9Writer);
	}

	/// <summary>
	/// Flushes all that's not been written yet.
	/// </summary>
	public static void Flush() => Loop(writers =>
	{
		foreach (var writer in writers)
			writer.Flush();
	});

	private static void WriteLog9Entry(Log9Entry entry)
	{
		// first, list all writers
		Loop(writers =>
		{
			ILog9Writer? lastWriter = default;
			foreach (var writer in writers)
			{
				// A writer only receives an entry when the entry's level is at least that writer's
				// MinimumLevel. A writer with a higher minimum is skipped silently.
				if (entry.Level < (lastWriter = writer).MinimumLevel)
					continue;
				// Each writer gets its own single-entry read-only sequence, created fresh for that
				// writer.
				lastWriter.Write(entry.ToReadOnlySingleton());
			}
		});
	}

	/// <summary>
	/// Every writer pass goes through here, so flushing and writing both enumerate under the same
	/// locking rule.
	/// </summary>
	private static void Loop(Action<IEnumerable<ILog9Writer>> action)
	{
		action(CloneableWriters());
	}

	/// <summary>
	/// This is the per-context writer set. It is cloneable so that derived contexts copy it instead
	/// of sharing it.
	/// </summary>
	private sealed class WriterList : IEnumerable<ILog9Writer>, ICloneable
	{
		private readonly List<ILog9Writer> _writers;

		public WriterList()
		{
			_writers = new List<ILog9Writer>();
			// Defaults are chosen in priority order, and only one is added: the raw console under
			// tests, the service log when running as a service or when LOG9_SERVICELOG is
			// non-empty, and the terminal otherwise.
			if (PlatformProvider.TestEnvironment)
			{
				_writers.Add(new RawConsoleLog9Writer());
				return;
			}
			if (ServiceRunner.Instance.IsService || !StringExtensions.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOG9_SERVICELOG")))
			{
				_writers.Add(PlatformProvider.GetImplementation<IServiceLog9Writer>());
				return;
			}
			_writers.Add(new TerminalLog9Writer());
		}

		/// <summary>
		/// AddOnce means that registering the same writer twice still leaves only one copy in the
		/// list.
		/// </summary>
		public void AddWriter(ILog9Writer writer) => _writers.AddOnce(writer);

		public void RemoveWriter(ILog9Writer writer) => _writers.Remove(writer);

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public IEnumerator<ILog9Writer> GetEnumerator() => _writers.GetEnumerator();

		object ICloneable.Clone() => Copy();

		public WriterList Copy()
		{
			// The new instance already holds its own default writer. SetRange then replaces the
			// writers with this list's contents.
			var copy = new WriterList();
			copy._writers.SetRange(_writers);
			return copy;
		}
	}
	#endregion
}
