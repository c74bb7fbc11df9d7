/*
 * Immutable pair of two values of any types with value equality: two pairs are equal when both
 * members are equal under their default comparers, and the hash mixes both members so equal pairs
 * get equal hashes.
 */
using System.Collections.Generic;
using System.Diagnostics;

sealed class MemberPair<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _member;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _memberValue;

	[DebuggerHidden]
	public MemberPair(T0 member, T1 memberValue)
	{
		_member = member;
		_memberValue = memberValue;
	}

	public T0 GetMember()
	{
		return _member;
	}

	public T1 GetMemberValue()
	{
		return _memberValue;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		MemberPair<T0, T1> other = obj as MemberPair<T0, T1>;
		// The class overloads no operator, so this is a reference check that skips the member
		// comparisons for the same instance.
		if (this == other)
		{
			return true;
		}
		// A null argument or an object of another type makes the "as" cast yield null, giving
		// false.
		return (other != null) && EqualityComparer<T0>.Default.Equals(_member, other._member) && EqualityComparer<T1>.Default.Equals(_memberValue, other._memberValue);
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		return (((1154430865 + EqualityComparer<T0>.Default.GetHashCode(_member)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(_memberValue));
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// A null member prints as an empty slot, e.g. "{ member = , memberValue = 5 }".
		return string.Format(null, "{{ member = {0}, memberValue = {1} }}", new object[2]
		{
			_member?.ToString(),
			_memberValue?.ToString()
		});
	}
}
