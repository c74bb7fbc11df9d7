/*
 * Holds small internal helper types that do not depend on each other. They are a Fiber that wraps
 * a System.Threading.Thread, immutable pair and triple holders with field-by-field equality, a
 * lookup table with one extra tail entry, a path comparer that takes its per-directory name rules
 * from a file system service, a parent-linked chain of Markdown nodes, an enumerable that runs
 * callbacks when its enumerator is disposed, and a 64-bit stream offset that carries a flag in bit
 * 0. Only FileSystemPathComparer and its nested NameComparer share state, namely the single name
 * service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using GalrozaOne.Diagnostic;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using Markdig.Syntax;
using Thread = System.Threading.Thread;

internal sealed class ThreadFiber : Fiber
{
	private readonly Thread thread;

	private readonly int? nativeId;

	public ThreadFiber(Thread thread)
	{
		this.thread = thread;
		// The ID is taken from the thread that runs this constructor, through the platform process
		// provider, not from the wrapped thread object.
		nativeId = PlatformProvider.GetImplementation<IProcessProvider>().GetNativeCurrentThreadID();
	}

	public override bool HasExited
	{
		get
		{
			// Once the wrapped thread is no longer alive this reports true, whatever the base flag
			// holds; while it is alive, or when there is no thread, the base flag decides.
			if (IsAliveOrUnknown())
			{
				return base.HasExited;
			}
			return true;
		}
		protected set
		{
			base.HasExited = value;
		}
	}

	//
	// Résumé :
	//     Gets the native thread ID (Unix only)
	public override int? NativeID => nativeId;

	//
	// Résumé :
	//     Gets the managed thread ID
	protected override int? ManagedID => thread.ManagedThreadId;

	//
	// Résumé :
	//     Tells whether the thread is alive.
	//
	// Retours :
	//     True if the thread is alive or there is no thread
	private bool IsAliveOrUnknown()
	{
		// A null thread counts as possibly alive, so HasExited then falls back to the base flag.
		if (thread == null)
		{
			return true;
		}
		return thread.IsAlive;
	}

	//
	// Résumé :
	//     Occurs when exited.
	public override event EventHandler Exit
	{
		add
		{
			// Both add and remove throw, so callers cannot subscribe for exit notification on a
			// thread-backed fiber.
			throw new NotSupportedException("E0057: Exit event only valid on managed Fibers");
		}
		remove
		{
			throw new NotSupportedException("E0067: Exit event only valid on managed Fibers");
		}
	}

	//
	// Résumé :
	//     Gets the name.
	//
	// Valeur :
	//     The name.
	public override string Name => thread.Name;

	//
	// Résumé :
	//     Interrupts this execution. Although the target can ignore or handle the interruption,
	//     it is recommended that it terminates on interruption.
	public override void Interrupt()
	{
		Interrupt(thread, null);
	}

	//
	// Résumé :
	//     Waits for the target to exit this the specified time
	public override bool Wait(TimeSpan timeout)
	{
		// Thread.Join returns false if the timeout passes before the thread ends.
		return thread.Join(timeout);
	}

	protected override bool FiberEquals(Fiber other)
	{
		ThreadFiber threadFiber;
		if ((threadFiber = other as ThreadFiber) == null)
		{
			return false;
		}
		// Two fibers are equal when they wrap threads with the same managed ID, and
		// FiberGetHashCode hashes that same ID so equal fibers hash alike.
		return threadFiber.thread.ManagedThreadId == thread.ManagedThreadId;
	}

	protected override int FiberGetHashCode()
	{
		return thread.ManagedThreadId.GetHashCode();
	}
}
internal sealed class Pair8<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerHidden]
	public Pair8(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	public T0 First()
	{
		return first;
	}

	public T1 Second()
	{
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		var other = obj as Pair8<T0, T1>;
		// Reference equality is checked first as a shortcut; otherwise both fields must match
		// under their default equality comparers.
		if (this == other)
		{
			return true;
		}
		return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		return (-802861721 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		T0 val = first;
		string arg;
		// A null field is passed to string.Format as null, which formats it as an empty string.
		if (val == null)
		{
			arg = null;
		}
		else
		{
			arg = val.ToString();
		}
		T1 val2 = second;
		string arg2;
		if (val2 == null)
		{
			arg2 = null;
		}
		else
		{
			arg2 = val2.ToString();
		}
		return string.Format(null, "{{ <>h__TransparentIdentifier2 = {0}, l = {1} }}", new object[2] { arg, arg2 });
	}
}
internal sealed class DefaultTailList : ILookupTable
{
	private readonly ILookupTable inner;

	private readonly string tail;

	public DefaultTailList(ILookupTable inner, string tail)
	{
		this.inner = inner;
		this.tail = tail;
	}

	[SpecialName]
	public int GetCount()
	{
		// The count is one more than the inner table's count, because the tail string is added as
		// a final entry.
		return inner.GetCount() + 1;
	}

	public string this[int index]
	{
		get
		{
			// Any index at or past the inner count returns the tail. With an inner count of 2,
			// index 2 gives the tail and so does index 5.
			if (index < inner.GetCount())
			{
				return inner[index];
			}
			return tail;
		}
	}
}
internal sealed class FileSystemPathComparer : EntryPathComparer
{
	private readonly INameFileSystem9 nameFileSystem;

	public FileSystemPathComparer(IComponentSystem9 fileSystem)
	{
		// With no file system there is no name service, so every name comparison falls back to
		// ordinal string rules.
		nameFileSystem = fileSystem != null ? ServiceProviderUtility.AsService<INameFileSystem9>(fileSystem) : null;
	}

	public override bool Equals(EntryPath x, EntryPath y)
	{
		if (x is null)
		{
			return y is null;
		}
		if (y is null)
		{
			return false;
		}
		// Paths that differ in absoluteness or in name count are unequal before any name is
		// compared.
		if (x.IsAbsolute != y.IsAbsolute)
		{
			return false;
		}
		if (x.Length != y.Length)
		{
			return false;
		}
		for (int i = x.Length - 1; i >= 0; i--)
		{
			// Each name is compared under its own parent prefix x[..i], because the naming rules
			// (for example case sensitivity) can differ by directory. Going from the last name
			// backward usually finds a difference sooner.
			if (!NamesEqual(x[..i], x[i], y[i]))
			{
				return false;
			}
		}
		return true;
	}

	private bool NamesEqual(EntryPath parent, string name1, string name2)
	{
		// Only names under an absolute parent go to the file system's rules; relative paths use
		// exact string equality.
		if (nameFileSystem != null && parent.IsAbsolute)
		{
			return nameFileSystem.CompareNames(parent, name1, name2) == 0;
		}
		return (name1 == name2);
	}

	private int CompareNames(EntryPath parent, string name1, string name2)
	{
		if (nameFileSystem != null && parent.IsAbsolute)
		{
			return nameFileSystem.CompareNames(parent, name1, name2);
		}
		return string.Compare(name1, name2, StringComparison.Ordinal);
	}

	public override IEqualityComparer<string> GetEqualityComparer(EntryPath parent)
	{
		return new NameComparer(parent, this);
	}

	public override int GetHashCode(EntryPath path)
	{
		// The hash starts from absoluteness and length, then rotates and mixes in the per-name
		// hash of each name from index 2 onward, each under its own parent prefix.
		int hash = path.IsAbsolute.GetHashCode().RotateLeft(10) ^ path.Length;
		for (int i = 2; i < path.Length; i++)
		{
			hash = hash.RotateLeft(1) ^ GetNameHashCode(path[..i], path[i]);
		}
		return hash;
	}

	private int GetNameHashCode(EntryPath parent, string name)
	{
		if (nameFileSystem == null)
		{
			return name.GetHashCode();
		}
		return nameFileSystem.GetNameHashCode(parent, name);
	}

	public override int Compare(EntryPath x, EntryPath y)
	{
		// A null sorts before any path and two nulls are equal; after that, relative paths sort
		// before absolute ones.
		if (y == null)
		{
			return x != null ? 1 : 0;
		}
		if (x == null)
		{
			return -1;
		}
		if (x.IsAbsolute != y.IsAbsolute)
		{
			if (!x.IsAbsolute)
			{
				return -1;
			}
			return 1;
		}
		// Names are compared pairwise up to the shorter length. If all of them match, the shorter
		// path sorts first, so "a/b" against "a/b/c" gives 2 - 3 = -1.
		int commonLength = Math.Min(x.Length, y.Length);
		for (int i = 0; i < commonLength; i++)
		{
			int comparison = CompareNames(x[..i], x[i], y[i]);
			if (comparison != 0)
			{
				return comparison;
			}
		}
		return x.Length - y.Length;
	}

	protected override bool IsAncestorOf(EntryPath ancestor, EntryPath path, bool orSelf)
	{
		// An ancestor cannot have more names than the path. When orSelf is false, an equal length
		// is also rejected, so a path is not its own strict ancestor.
		if (ancestor.Length > path.Length)
		{
			return false;
		}
		if (!orSelf && ancestor.Length == path.Length)
		{
			return false;
		}
		if (ancestor.IsAbsolute != path.IsAbsolute)
		{
			return false;
		}
		// Only the ancestor's names are checked against the same positions in the path. With an
		// ancestor of length 2, indices 1 and 0 are compared and the path's remaining names are
		// ignored.
		for (int i = ancestor.Length - 1; i >= 0; i--)
		{
			if (!NamesEqual(ancestor[..i], ancestor[i], path[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Compares single names under a fixed parent, so hash sets and dictionaries of child names
	/// follow the same rules as the outer comparer.
	/// </summary>
	private sealed class NameComparer : IEqualityComparer<string>
	{
		private readonly EntryPath parent;

		private readonly FileSystemPathComparer comparer;

		public NameComparer(EntryPath parent, FileSystemPathComparer comparer)
		{
			this.parent = parent;
			this.comparer = comparer;
		}

		public bool Equals(string x, string y)
		{
			return comparer.NamesEqual(parent, x, y);
		}

		public int GetHashCode(string name)
		{
			return comparer.GetNameHashCode(parent, name);
		}
	}
}
internal sealed class Triple<T0, T1, T2>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 third;

	[DebuggerHidden]
	public Triple(T0 first, T1 second, T2 third)
	{
		this.first = first;
		this.second = second;
		this.third = third;
	}

	public T0 First()
	{
		return first;
	}

	public T1 Second()
	{
		return second;
	}

	public T2 Third()
	{
		return third;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		var other = obj as Triple<T0, T1, T2>;
		if (this == other)
		{
			return true;
		}
		// All three fields must match under their default equality comparers unless both
		// references are the same object.
		return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second) && EqualityComparer<T2>.Default.Equals(third, other.third);
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		return ((-826459051 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(third);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		T0 val = first;
		string arg;
		if (val == null)
		{
			arg = null;
		}
		else
		{
			arg = val.ToString();
		}
		T1 val2 = second;
		string arg2;
		if (val2 == null)
		{
			arg2 = null;
		}
		else
		{
			arg2 = val2.ToString();
		}
		T2 val3 = third;
		string arg3;
		if (val3 == null)
		{
			arg3 = null;
		}
		else
		{
			arg3 = val3.ToString();
		}
		return string.Format(null, "{{ AnyPath = {0}, EntryPath = {1}, FileSystem = {2} }}", new object[3] { arg, arg2, arg3 });
	}
}
internal sealed class AncestorLink
{
	private readonly MarkdownObject node;

	private readonly AncestorLink parent;

	public AncestorLink(MarkdownObject node, AncestorLink parent)
	{
		this.node = node;
		this.parent = parent;
	}

	public MarkdownObject Node()
	{
		return node;
	}

	public AncestorLink Parent()
	{
		return parent;
	}

	public IEnumerable<AncestorLink> Ancestors()
	{
		// Yields this link first, then each parent in turn, and stops after the link whose parent
		// is null.
		for (AncestorLink link = this; link != null; link = link.Parent())
		{
			yield return link;
		}
	}
}
internal sealed class ActionEnumerable<T0> : IEnumerable<T0>, IEnumerable
{
	private readonly IEnumerable<T0> source;

	private readonly Action[] actions;

	public ActionEnumerable(IEnumerable<T0> source, params Action[] actions)
	{
		this.source = source;
		this.actions = actions;
	}

	public IEnumerator<T0> GetEnumerator()
	{
		// Each call wraps a fresh source enumerator, so the actions run once for every enumeration
		// that is disposed.
		return new ActionEnumerator(source.GetEnumerator(), actions);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private sealed class ActionEnumerator : IEnumerator<T0>, IEnumerator, IDisposable
	{
		private readonly IEnumerator<T0> inner;

		private readonly IList<Action> actions;

		public ActionEnumerator(IEnumerator<T0> inner, IList<Action> actions)
		{
			this.inner = inner;
			this.actions = actions;
		}

		public T0 Current
		{
			get
			{
				return inner.Current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}

		public void Dispose()
		{
			// The inner enumerator is disposed before the actions run; if that disposal throws,
			// the actions do not run.
			inner.Dispose();
			actions.ForEach(action => action());
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
internal readonly struct Bitfield
{
	private readonly ulong value;

	private Bitfield(ulong value)
	{
		this.value = value;
	}

	public static readonly Bitfield Empty;

	public ulong Offset()
	{
		// The offset is the stored value with bit 0 cleared, because bit 0 holds the terminal
		// flag.
		return value & 18446744073709551614ul;
	}

	public bool IsTerminal()
	{
		return (value & 1u) != 0;
	}

	public bool IsZero()
	{
		return value == 0;
	}

	public Bitfield WithTerminal()
	{
		return new Bitfield(value | 1u);
	}

	public Bitfield WithoutTerminal()
	{
		return new Bitfield(value & 18446744073709551614ul);
	}

	public static Bitfield Create(ulong offset, bool terminal)
	{
		// The offset is expected to have bit 0 clear, since bit 0 is overwritten by the terminal
		// flag.
		return new Bitfield(offset | (terminal ? 1u : 0u));
	}

	public void Write(Stream stream, int size)
	{
		stream.WriteFixedSize((long)value, size);
	}

	public static Bitfield Read(Stream stream, int size)
	{
		// Reads the value as a signed long of the given byte size and reinterprets it as unsigned.
		return new Bitfield((ulong)stream.ReadFixedSizeLong(size).Value);
	}

	public bool SeekTo(Stream stream)
	{
		long offset = (long)Offset();
		// Returns false when the stream ends up at a different position from the requested offset.
		return stream.Seek(offset, SeekOrigin.Begin) == offset;
	}

	public static Bitfield[] ReadTable(Stream stream, int size)
	{
		// The table always has 256 entries of size bytes each, so size << 8 bytes are read. With a
		// size of 4 that is 1024 bytes, and entry 3 is decoded starting at byte 12.
		byte[] bytes = new byte[size << 8];
		stream.ReadAll(bytes, 0, bytes.Length);
		Bitfield[] table = new Bitfield[256];
		for (int i = 0; i < 256; i++)
		{
			table[i] = new Bitfield(bytes.GetLong(size, 8, i * size));
		}
		return table;
	}
}
