/*
 * Holds a stack of snapshots over a fixed set of sources. Create pushes a first snapshot, so the
 * first Revert restores the state at creation. Snapshot returns the current state without pushing
 * it. Property changes from any source are passed on with their original sender.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalrozaOne.Utility;

namespace GalrozaOne.State;
public class StateStack
{
	private readonly StateSource[] _stateSources;
	private readonly Stack<StateSnapshot> _snapshots = new Stack<StateSnapshot>();
	private StateStack(params StateSource[] stateSources)
	{
		_stateSources = stateSources;
		_stateSources.ForEach(a => Register(a));
	}

	public Stack<StateSnapshot> Snapshots => _snapshots;

	public event PropertyChangedEventHandler PropertyChanged;
	private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		PropertyChanged?.Invoke(sender, e);
	}

	public void PushSnapshot()
	{
		Snapshots.Push(StateSnapshot.Load(_stateSources));
	}

	public StateSnapshot Snapshot()
	{
		return StateSnapshot.Load(_stateSources);
	}

	public bool Revert()
	{
		// Once the initial snapshot has been popped, Revert returns false until PushSnapshot is
		// called again.
		if (Snapshots.Count == 0)
			return false;
		Snapshots.Pop().Apply();
		return true;
	}

	public static StateStack Create(params StateSource[] stateSources)
	{
		var stateStack = new StateStack(stateSources);
		stateStack.PushSnapshot();
		return stateStack;
	}
	private void Register(StateSource stateSource)
	{
		stateSource.AddPropertyChanged(OnPropertyChanged);
	}
}
