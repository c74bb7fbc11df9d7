using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Utility;

namespace GalrozaOne.State;
/// <summary>
/// Snapshot
/// </summary>
/// <remarks>
/// Snapshot stands for one of the element of a values list
/// </remarks>
public class StateSnapshot
{
	private readonly IDictionary<MemberBinding, object> _memberValues;

	/// <summary>
	/// Loads the snapshot of the given members (properties, fields)
	/// </summary>
	/// <param name="stateSources">The state source.</param>
	private StateSnapshot(params StateSource[] stateSources)
	{
		// Each member read becomes a key, so a member present in two sources makes ToDictionary
		// throw on the duplicate key; an empty source list yields an empty snapshot.
		_memberValues = stateSources.SelectMany(o => o.GetMembers()).ToDictionary(o => o, o => o.ReadValue());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="StateSnapshot" /> class.
	/// </summary>
	/// <param name="stateSnapshot">The state snapshot.</param>
	private StateSnapshot(StateSnapshot stateSnapshot)
	{
		// Copies the member map so later changes to either snapshot's dictionary do not affect the
		// other.
		_memberValues = new Dictionary<MemberBinding, object>(stateSnapshot._memberValues);
	}

	/// <summary>
	/// Applies this snapshot to original object.
	/// </summary>
	public void Apply()
	{
		// for each member, simply set their value again
		foreach (var a in _memberValues)
			a.Key.WriteValue(a.Value);
	}

	/// <summary>
	/// Gets snapshot of the spcified <see cref="MemberBinding"/> values
	/// </summary>
	/// <param name="stateSources">The state source.</param>
	/// <returns></returns>
	public static StateSnapshot Load(params StateSource[] stateSources)
	{
		return new StateSnapshot(stateSources);
	}

	public static StateSnapshot Load(object o)
	{
		return new StateSnapshot(new StateSource(o));
	}

	/// <summary>
	/// True when this snapshot holds a member the other lacks or a value that differs from it;
	/// members only in the other snapshot are not considered, so the check is one-directional.
	/// </summary>
	public bool Overrides(StateSnapshot stateSnapshot)
	{
		foreach (var a in _memberValues)
		{
			if (!stateSnapshot._memberValues.TryGetValue(a.Key, out var v))
				return true;
			if (!a.Key.ValuesEqual(a.Value, v))
				return true;
		}
		// An empty snapshot never overrides anything.
		return false;
	}
}
