/*
 * Presents exactly one fixed value as a read-only list through the generic and non-generic
 * collection interfaces, each member implemented explicitly so it is reachable only through an
 * interface reference. Every count is 1 and index 0 is the only valid position. Lookups use the
 * default equality comparer, and every mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class SingleItemReadOnlyList<T0> : IEnumerable, ICollection, IList, IEnumerable<T0>, IReadOnlyCollection<T0>, IReadOnlyList<T0>, ICollection<T0>, IList<T0>
{
	private readonly T0 item;

	public SingleItemReadOnlyList(T0 value)
	{
		item = value;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return new SingleItemEnumerator(item);
	}

	int ICollection.Count
	{
		get
		{
			return 1;
		}
	}

	bool ICollection.IsSynchronized
	{
		get
		{
			return false;
		}
	}

	object ICollection.SyncRoot
	{
		get
		{
			// The list itself serves as the lock object; no code here locks on it.
			return this;
		}
	}

	void ICollection.CopyTo(Array array, int index)
	{
		// Copies the one item into position index; Array.SetValue raises its own exceptions for an
		// out-of-range index or an incompatible element type.
		array.SetValue(item, index);
	}

	object IList.this[int index]
	{
		get
		{
			// Only 0 is accepted, so any other index, negative ones included, throws.
			if (index != 0)
			{
				throw new IndexOutOfRangeException();
			}
			return item;
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	bool IList.IsFixedSize
	{
		get
		{
			return true;
		}
	}

	bool IList.IsReadOnly
	{
		get
		{
			return true;
		}
	}

	int IList.Add(object value)
	{
		throw new NotSupportedException();
	}

	void IList.Clear()
	{
		throw new NotSupportedException();
	}

	bool IList.Contains(object value)
	{
		// A value of another type makes the cast throw InvalidCastException; for a reference-type
		// T0, null casts fine and matches only a null item.
		return EqualityComparer<T0>.Default.Equals(item, (T0)value);
	}

	int IList.IndexOf(object value)
	{
		// Example: with item 5, IndexOf(5) gives 0 and IndexOf(7) gives -1.
		return !EqualityComparer<T0>.Default.Equals(item, (T0)value) ? (-1) : 0;
	}

	void IList.Insert(int index, object value)
	{
		throw new NotSupportedException();
	}

	void IList.Remove(object value)
	{
		throw new NotSupportedException();
	}

	void IList.RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	IEnumerator<T0> IEnumerable<T0>.GetEnumerator()
	{
		return new SingleItemEnumerator(item);
	}

	int IReadOnlyCollection<T0>.Count
	{
		get
		{
			return 1;
		}
	}

	T0 IReadOnlyList<T0>.this[int index]
	{
		get
		{
			if (index != 0)
			{
				throw new IndexOutOfRangeException();
			}
			return item;
		}
	}

	int ICollection<T0>.Count
	{
		get
		{
			return 1;
		}
	}

	bool ICollection<T0>.IsReadOnly
	{
		get
		{
			return true;
		}
	}

	void ICollection<T0>.Add(T0 value)
	{
		throw new NotSupportedException();
	}

	void ICollection<T0>.Clear()
	{
		throw new NotSupportedException();
	}

	bool ICollection<T0>.Contains(T0 value)
	{
		return EqualityComparer<T0>.Default.Equals(item, value);
	}

	void ICollection<T0>.CopyTo(T0[] array, int arrayIndex)
	{
		array[arrayIndex] = item;
	}

	bool ICollection<T0>.Remove(T0 value)
	{
		throw new NotSupportedException();
	}

	T0 IList<T0>.this[int index]
	{
		get
		{
			if (index != 0)
			{
				throw new IndexOutOfRangeException();
			}
			return item;
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	int IList<T0>.IndexOf(T0 value)
	{
		return !EqualityComparer<T0>.Default.Equals(item, value) ? (-1) : 0;
	}

	void IList<T0>.Insert(int index, T0 value)
	{
		throw new NotSupportedException();
	}

	void IList<T0>.RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Yields the item once: the first MoveNext returns true, and later calls return false until
	/// Reset clears the flag. Current returns the item in any state, and Dispose has nothing to
	/// release.
	/// </summary>
	private sealed class SingleItemEnumerator : IDisposable, IEnumerator, IEnumerator<T0>
	{
		private readonly T0 item;
		/// <summary>
		/// False until the first MoveNext; this is the enumerator's only mutable state.
		/// </summary>
		private bool moved;

		public SingleItemEnumerator(T0 value)
		{
			item = value;
		}

		object IEnumerator.Current
		{
			get
			{
				return item;
			}
		}

		T0 IEnumerator<T0>.Current
		{
			get
			{
				return item;
			}
		}

		bool IEnumerator.MoveNext()
		{
			if (!moved)
			{
				moved = true;
				return true;
			}
			return false;
		}

		void IEnumerator.Reset()
		{
			moved = false;
		}

		void IDisposable.Dispose()
		{
		}
	}
}
