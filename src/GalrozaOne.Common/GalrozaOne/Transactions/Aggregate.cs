/*
 * Groups commit and rollback actions into a unit of work kept on a per-thread stack, whose top is
 * Current. New pushes a fresh aggregate, while NewOrExisting reuses Current by raising its pending
 * and usage counts. Each caller therefore calls Commit or Abort, then Dispose, once. Whichever
 * Commit or Abort brings the pending count to zero decides the outcome: commits run in
 * registration order, rollbacks in reverse. A final Dispose while still pending aborts, and pops
 * the aggregate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GalrozaOne.Aspect;
using GalrozaOne.Exceptions;
using GalrozaOne.Time;

namespace GalrozaOne.Transactions;

[DebuggerDisplay("{ID}: {Name}")]
[LightDispose]
public class Aggregate : IAutoDisposable, IDisposable
{
    /// <summary>
    /// Each thread has its own stack, created lazily by GetStack, so Current and the Release check
    /// only see aggregates made on that thread.
    /// </summary>
    [ThreadStatic] 
    private static Stack<Aggregate> threadAggregates;
    /// <summary>
    /// Shared by all threads and advanced with Interlocked, so IDs are unique across the process.
    /// </summary>
    private static int lastId;

    private readonly string name;
    private readonly int id;
    private AggregateState state;
    private readonly Aggregate parent;
    private readonly Hashtable items;

    /// <summary>
    /// Both start at 1 for the creating caller, and each NewOrExisting reuse adds one. pendingCount
    /// counts Commit/Abort calls still due; usageCount counts Dispose calls still due.
    /// </summary>
    private int pendingCount = 1;
    private int usageCount = 1;
    private readonly List<(AggregateAction Commit, AggregateAction Rollback)> actions = new();

    private Aggregate(Aggregate parent, string name)
    {
        this.name = name;
        id = Interlocked.Increment(ref lastId);
        items = new Hashtable();
        SetState(AggregateState.Pending);
        this.parent = parent;
    }

    private static Stack<Aggregate> GetStack()
    {
        var current = threadAggregates;
        if (current == null)
        {
            current = new Stack<Aggregate>();
            threadAggregates = current;
        }

        return current;
    }
    public static Aggregate Current => GetStack().Count == 0 ? null : GetStack().Peek();

    public string Name => name;

    public int ID => id;

    public static Aggregate New(string name = null)
    {
        // The parent is whatever is Current on this thread, possibly null; the new aggregate
        // becomes Current.
        var aggregate = new Aggregate(Current, name);
        GetStack().Push(aggregate);
        return aggregate;
    }

    /// <summary>
    /// The parent is only recorded; it plays no part in Commit, Abort or Release.
    /// </summary>
    public static Aggregate New(Aggregate parent, string name = null)
    {
        var aggregate = new Aggregate(parent, name);
        GetStack().Push(aggregate);
        return aggregate;
    }

    public static Aggregate NewOrExisting(string name = null)
    {
        if (Current is Aggregate existingAggregate)
        {
            existingAggregate.pendingCount++;
            existingAggregate.usageCount++;
            return existingAggregate;
        }

        return New(name);
    }
    
    public AggregateState State => state;

    private void SetState(AggregateState state)
    {
        this.state = state;
    }

    public Aggregate Parent => parent;

    public void Commit()
    {
        if (State == AggregateState.Pending)
        {
            // E.g. after one reuse the count is 2: the first Commit leaves 1 and does nothing, and
            // the second sets Committed and runs the commits. Calls after the state is settled are
            // ignored.
            var pending = pendingCount - 1; this.pendingCount = pending;
            if (pending == 0)
            {
                SetState(AggregateState.Committed);
                RunCommits();
            }
        }
    }

    public void Abort()
    {
        if (State == AggregateState.Pending)
        {
            var pending = pendingCount - 1; this.pendingCount = pending;
            if (pending == 0)
            {
                SetState(AggregateState.Aborted);
                RunRollbacks();
            }
        }
    }

    public void LightDispose(bool disposing)
    {
        Release();
    }

    private void Release()
    {
        // Disposal must follow stack order on the owning thread; disposing an aggregate that is
        // not on top throws before any count changes.
        if (Current != this)
            throw new MisconceptionException((ExceptionCode)"E0053");
        try
        {
            var connections = usageCount - 1; this.usageCount = connections;
            if (connections == 0)
            {
                // Reaching the last Dispose with no deciding Commit or Abort aborts; e.g. New
                // followed directly by Dispose runs the rollbacks.
                if (State == AggregateState.Pending && pendingCount > 0)
                {
                    SetState(AggregateState.Aborted);
                    RunRollbacks();
                }
            }
        }
        finally
        {
            // Popping in finally removes the aggregate from the stack even when a rollback throws.
            if (usageCount == 0)
                GetStack().Pop();
        }
    }

    private void RunCommits()
    {
        foreach (var (commit, _) in actions)
        {
            commit?.Invoke();
        }

        // Clearing drops the delegates so none runs twice; if an action throws, the remaining ones
        // are skipped and the list is kept.
        ClearActions();
    }
    private void RunRollbacks()
    {
        // Rollbacks run last-registered first, undoing steps in reverse.
        for (var rollbackIndex = actions.Count - 1; rollbackIndex >= 0; rollbackIndex--)
        {
            var rollback = actions[rollbackIndex].Rollback;
            rollback?.Invoke();
        }

        ClearActions();
    }

    private void ClearActions()
    {
        actions.Clear();
    }

    public void RegisterActions(AggregateAction commit, AggregateAction rollback)
    {
        // While pending the pair is queued; once settled, only the action matching the outcome
        // runs at once and the other is discarded.
        switch (State)
        {
            case AggregateState.Pending:
                actions.Add((commit, rollback));
                return;
            case AggregateState.Aborted:
                rollback?.Invoke();
                return;
            case AggregateState.Committed:
                commit?.Invoke();
                return;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Per-aggregate bag of named values; a missing key reads as null, as Hashtable returns.
    /// </summary>
    public object this[string index]
    {
        get => items[index];
        set => items[index] = value;
    }
    public void Dispose()
    {
        this.DisposeSurrogate();
    }
}
