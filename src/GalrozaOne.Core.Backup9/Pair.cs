using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Combines two values
/// </summary>
internal sealed class Pair<T0, T1>
{
	/// <summary>
	/// Item 0.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _0;
	/// <summary>
	/// Item 1.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _1;

	/// <summary>
	/// Initializes a new instance of the <see cref="Pair{T0, T1}"/> class.
	/// </summary>
	[DebuggerHidden]
	public Pair(T0 _0, T1 _1)
	{
		this._0 = _0;
		this._1 = _1;
	}

	/// <summary>
	/// Item 0.
	/// </summary>
	public T0 First()
	{
		return _0;
	}

	/// <summary>
	/// Item 1.
	/// </summary>
	public T1 Second()
	{
		return _1;
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current object.
	/// </summary>
	[DebuggerHidden]
	public override bool Equals(object? obj)
	{
		// A non-Pair or a Pair with other type arguments becomes null and is unequal.
		var item = obj as Pair<T0, T1>;
		if (ReferenceEquals(this, item))
			return true;
		// Items are compared with the default comparers, so two null items are equal.
		return item != null
			&& EqualityComparer<T0>.Default.Equals(_0, item._0)
			&& EqualityComparer<T1>.Default.Equals(_1, item._1);
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	[DebuggerHidden]
	public override int GetHashCode()
	{
		// A fixed seed keeps the hash stable for equal pairs; a null item adds the default
		// comparer's hash, which is 0.
		int num = -152417401;
		num = (num + EqualityComparer<T0>.Default.GetHashCode(_0)) * -1521134295;
		// Item 1 is added without a final multiply, so swapping items of the same type usually
		// gives a different hash.
		num = num + EqualityComparer<T1>.Default.GetHashCode(_1);
		return num;
	}

	/// <summary>
	/// Returns a <see cref="System.String" /> that represents this instance.
	/// </summary>
	[DebuggerHidden]
	public override string ToString()
	{
		// Null items are passed as null, which string.Format prints as an empty string.
		object?[] obj = new object?[2]
		{
			_0 == null ? null : _0.ToString(),
			_1 == null ? null : _1.ToString()
		};

		// The doubled braces print literal braces around the two values.
		return string.Format(null, "{{ hour = {0}, _ = {1} }}", obj);
	}
}
