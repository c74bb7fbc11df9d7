using GalrozaOne.Events;
using GalrozaOne.Http.Thread;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using MessagePack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace GalrozaOne.Threading;

/// <summary>
///     A fiber is a thread-like execution context
/// </summary>
[DebuggerDisplay("{Name} ({DebugType})")]
public abstract class Fiber : IEquatable<Fiber>
{
    /// <summary>
    ///     The fiber context.
    /// </summary>
    private FiberContext? _context;

    /// <summary>
    ///     The default stack size
    /// </summary>
    public static readonly int DefaultStackSize = UnitsUtility.KiB(512);

    /// <summary>
    ///     The unhandled exception
    /// </summary>
    public static UnhandledExceptionEventHandler? UnhandledException;

    /// <summary>
    ///     The starting method
    /// </summary>
    protected Delegate? FiberStart;

    /// <summary>
    ///     The parameter to be passed to the starting method
    /// </summary>
    protected object[]? FiberParameters;

    /// <summary>
    ///     Whether or not the fiber has exited
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has exited; otherwise, <c>false</c>.
    /// </value>
    private bool _hasExited;

    /// <summary>
    ///     The increment
    /// </summary>
    private readonly int _increment;

    /// <summary>
    ///     The fiber identifier counter lock
    /// </summary>
    private static readonly object FiberIDCounterLock = new();

    /// <summary>
    ///     The fiber identifier counter
    /// </summary>
    private static int FiberIDCounter = 1000;

    /// <summary>
    ///     The thread static
    /// </summary>
    [ThreadStatic] private static Fiber? _current;

    /// <summary>
    ///     The main context
    /// </summary>
    private static readonly Fiber MainFiber;

    /// <summary>
    ///     The fibers lock.
    /// </summary>
    private static readonly object FibersLock = new();

    /// <summary>
    ///     All fibers
    /// </summary>
    private static IList<Fiber> Fibers_ = new List<Fiber>();

    /// <summary>
    /// Occurs when fiber gets a culture.
    /// </summary>
    private static EventHandler<FiberCultureEventArgs>? _gettingCulture;

    /// <summary>
    ///     Every list.
    /// </summary>
    private static readonly IDictionary<string, EveryCallback> Every = new Dictionary<string, EveryCallback>();

    /// <summary>
    ///     The every thread.
    /// </summary>
    private static Fiber? _everyFiber;

    /// <summary>
    ///     Whether or not domain unload has been hooked
    /// </summary>
    private static bool _everyDomainUnloadHooked;

    /// <summary>
    ///     Occurs when managed thread API calls return.
    /// </summary>
    public abstract event EventHandler Exit;

    /// <summary>
    ///     Gets the name of the fiber.
    /// </summary>
    public abstract string? Name { get; }

    /// <summary>
    /// Initializes static members of the <see cref="Fiber"/> class.
    /// </summary>
    static Fiber()
    {
        // MainFiber is whichever fiber is current on the thread that first touches the Fiber type,
        // so Main depends on which thread triggers the static constructor, not necessarily the
        // process entry thread.
        MainFiber = Current;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Fiber" /> class.
    /// </summary>
    protected Fiber()
    {
        // The counter starts at 1000 and is pre-incremented under the lock, so the first fiber
        // gets ID 1001 and every ID is unique; after int.MaxValue increments it would wrap to
        // negative values.
        lock (FiberIDCounterLock)
            _increment = ++FiberIDCounter;
        // clone from current one
        _current?.CloneContext(this);
        // Registration happens at the end of the base constructor, before any derived constructor
        // body runs, so the list can hold a fiber that is not fully built yet.
        AddFiber(this);
    }

    /// <summary>
    ///     Gets the fiber context.
    /// </summary>
    /// <value>
    ///     The context.
    /// </value>
    /// <remarks>
    ///     Any fiber-dependant values should be hooked to this context.
    /// </remarks>
    public FiberContext Context => _context ??= new FiberContext();

    /// <summary>
    ///     Clones the context from this instance to target.
    /// </summary>
    /// <param name="target">The target.</param>
    public void CloneContext(Fiber target)
    {
        // The target gets its own copy, so later changes on either side do not show on the other;
        // compare ShareContext, which makes both use the same instance.
        target._context = Context.Clone();
    }

    /// <summary>
    ///     Shares the context of this instance to target.
    /// </summary>
    /// <param name="target">The target.</param>
    public void ShareContext(Fiber target)
    {
        // Both fibers now hold the same FiberContext instance, so a change made through one is
        // seen by the other.
        target._context = Context;
    }

    /// <summary>
    ///     Gets or set the thread context that can be hooked on HTTP client context
    /// </summary>
    /// <value>
    ///     The thread context.
    /// </value>
    public IThreadContext ThreadContext => new FiberThreadContext(this);

    /// <summary>
    /// Gets a value indicating whether this instance has exited. Fiber.Exit must have been fired, or sooner EXIT has been requested.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has exited; otherwise, <c>false</c>.
    /// </value>
    public virtual bool HasExited
    {
        get => _hasExited;
        protected set => _hasExited = value;
    }

    /// <summary>
    ///     Gets the name of the group.
    ///     If fiber name is $"MyFiber#{somedynamicid}", group name is $"MyFiber#..."
    /// </summary>
    public string? GroupName
    {
        get
        {
            var name = Name;
            if (name == null)
                return null;
            // Only the part before the first '#' is kept: "Worker#42" gives "Worker#...", "Worker"
            // stays as is, and "A#B#C" gives "A#...".
            return name.IndexOf('#') < 0 ? name : name.Split('#')[0] + "#...";
        }
    }

    /// <summary>
    ///     Gets the type name for debug (Thread or Fiber)
    /// </summary>
    /// <value>
    ///     The type of the debug.
    /// </value>
    private string DebugType => GetType().Name;

    /// <summary>
    ///     Gets the fiber identifier.
    /// </summary>
    /// <value>
    ///     The identifier.
    /// </value>
    public int ID => _increment;

    /// <summary>
    ///     Gets the native (builtin) identifier for this fiber.
    /// </summary>
    /// <value>
    ///     The thread identifier.
    /// </value>
    public virtual int? NativeID => null;

    /// <summary>
    ///     Gets the managed identifier for this fiber.
    /// </summary>
    /// <value>
    ///     The managed identifier.
    /// </value>
    protected virtual int? ManagedID => null;

    /// <summary>
    ///     Gets the current fiber.
    /// </summary>
    /// <value>
    ///     The current.
    /// </value>
    public static Fiber Current
    {
        get
        {
            var fiber = _current;
            if (fiber == null)
                _current = fiber = new ThreadFiber(Thread.CurrentThread);
            return fiber;
        }

        // Lets derived fibers set the thread-static value on the thread they run on; it affects
        // only the calling thread.
        protected set => _current = value;
    }

    /// <summary>
    ///     Gets the main fiber.
    ///     Makes no sense to use this property in a process, as the main fiber can be of another instance.
    /// </summary>
    /// <value>
    ///     The main.
    /// </value>
    public static Fiber Main => MainFiber;

    /// <summary>
    ///     Gets a value indicating whether this instance is main fiber.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is main fiber; otherwise, <c>false</c>.
    /// </value>
    public bool IsMain => Equals(Main);

    /// <summary>
    ///     Raises the <see cref="UnhandledException" /> event.
    /// </summary>
    /// <param name="fiber">The fiber.</param>
    /// <param name="ex">The ex.</param>
    internal static void RaiseUnhandledException(Fiber fiber, Exception ex)
    {
        // The fiber is passed as sender, and the event args mark the exception as non-terminating
        // (IsTerminating false).
        UnhandledException.Raise(fiber, new UnhandledExceptionEventArgs(ex, false));
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start(string? name, Action fiberStart, int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        // Every Start overload packs its arguments into an object array in declaration order;
        // ActionFiber must hand them to the delegate in that same order.
        return new ActionFiber(fiberStart, Array.Empty<object>(), name, stackSize, threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T">Type of the method parameter</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter">The fiber parameter.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T>(string? name, Action<T> fiberStart, T fiberParameter, int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart, new object[] { fiberParameter }, name, stackSize, threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter1.</param>
    /// <param name="fiberParameter2">The parameter2.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2>(string? name, Action<T1, T2> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart, new object[] { fiberParameter1, fiberParameter2 }, name, stackSize,
            threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <typeparam name="T3">3rd parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter1.</param>
    /// <param name="fiberParameter2">The parameter2.</param>
    /// <param name="fiberParameter3">The parameter3.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2, T3>(string? name, Action<T1, T2, T3> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2, T3 fiberParameter3,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart, new object[] { fiberParameter1, fiberParameter2, fiberParameter3 }, name,
            stackSize, threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <typeparam name="T3">3rd parameter type</typeparam>
    /// <typeparam name="T4">4th parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter 1.</param>
    /// <param name="fiberParameter2">The parameter 2.</param>
    /// <param name="fiberParameter3">The parameter 3.</param>
    /// <param name="fiberParameter4">The parameter 4.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2, T3, T4>(string? name, Action<T1, T2, T3, T4> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2, T3 fiberParameter3, T4 fiberParameter4,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart,
            new object[] { fiberParameter1, fiberParameter2, fiberParameter3, fiberParameter4 }, name, stackSize,
            threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <typeparam name="T3">3rd parameter type</typeparam>
    /// <typeparam name="T4">4th parameter type</typeparam>
    /// <typeparam name="T5">5th parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter 1.</param>
    /// <param name="fiberParameter2">The parameter 2.</param>
    /// <param name="fiberParameter3">The parameter 3.</param>
    /// <param name="fiberParameter4">The parameter 4.</param>
    /// <param name="fiberParameter5">The parameter 5.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2, T3, T4, T5>(string? name, Action<T1, T2, T3, T4, T5> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2, T3 fiberParameter3, T4 fiberParameter4, T5 fiberParameter5,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart,
            new object[] { fiberParameter1, fiberParameter2, fiberParameter3, fiberParameter4, fiberParameter5 }, name,
            stackSize, threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <typeparam name="T3">3rd parameter type</typeparam>
    /// <typeparam name="T4">4th parameter type</typeparam>
    /// <typeparam name="T5">5th parameter type</typeparam>
    /// <typeparam name="T6">6th parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter 1.</param>
    /// <param name="fiberParameter2">The parameter 2.</param>
    /// <param name="fiberParameter3">The parameter 3.</param>
    /// <param name="fiberParameter4">The parameter 4.</param>
    /// <param name="fiberParameter5">The parameter 5.</param>
    /// <param name="fiberParameter6">The parameter 6.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2, T3, T4, T5, T6>(string? name, Action<T1, T2, T3, T4, T5, T6> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2, T3 fiberParameter3, T4 fiberParameter4, T5 fiberParameter5,
        T6 fiberParameter6,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart,
            new object[] { fiberParameter1, fiberParameter2, fiberParameter3, fiberParameter4, fiberParameter5, fiberParameter6 },
            name, stackSize, threadPriority);
    }

    /// <summary>
    ///     Starts a fiber with the specified fiber start method.
    /// </summary>
    /// <typeparam name="T1">1st parameter type</typeparam>
    /// <typeparam name="T2">Second parameter type</typeparam>
    /// <typeparam name="T3">3rd parameter type</typeparam>
    /// <typeparam name="T4">4th parameter type</typeparam>
    /// <typeparam name="T5">5th parameter type</typeparam>
    /// <typeparam name="T6">6th parameter type</typeparam>
    /// <typeparam name="T7">7th parameter type</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="fiberStart">The fiber start.</param>
    /// <param name="fiberParameter1">The parameter 1.</param>
    /// <param name="fiberParameter2">The parameter 2.</param>
    /// <param name="fiberParameter3">The parameter 3.</param>
    /// <param name="fiberParameter4">The parameter 4.</param>
    /// <param name="fiberParameter5">The parameter 5.</param>
    /// <param name="fiberParameter6">The parameter 6.</param>
    /// <param name="fiberParameter7">The parameter 7.</param>
    /// <param name="stackSize">Size of the stack.</param>
    /// <param name="threadPriority">The thread priority.</param>
    /// <returns>
    ///     The new fiber
    /// </returns>
    public static Fiber Start<T1, T2, T3, T4, T5, T6, T7>(string? name, Action<T1, T2, T3, T4, T5, T6, T7> fiberStart,
        T1 fiberParameter1, T2 fiberParameter2, T3 fiberParameter3, T4 fiberParameter4, T5 fiberParameter5,
        T6 fiberParameter6, T7 fiberParameter7,
        int? stackSize = null,
        ThreadPriority threadPriority = ThreadPriority.Normal)
    {
        return new ActionFiber(fiberStart,
            new object[] { fiberParameter1, fiberParameter2, fiberParameter3, fiberParameter4, fiberParameter5, fiberParameter6, fiberParameter7 },
            name, stackSize, threadPriority);
    }

    /// <summary>
    ///     Adds this fiber to fiber list.
    /// </summary>
    /// <param name="fiber">The fiber.</param>
    private static void AddFiber(Fiber fiber)
    {
        lock (FibersLock)
        {
            // Exited fibers are pruned on every add, so the list grows only with live fibers and
            // no separate cleanup pass is needed.
            RemoveExitedFibers();
            Fibers_.Add(fiber);
        }
    }

    /// <summary>
    ///     Gets all current fibers.
    /// </summary>
    /// <value>
    ///     The fibers.
    /// </value>
    public static IList<Fiber> Fibers
    {
        get
        {
            lock (FibersLock)
            {
                // Pruning again on read means callers never see a fiber whose HasExited was true
                // at this moment.
                RemoveExitedFibers();
                // A snapshot array is returned, so callers can enumerate it outside the lock while
                // other threads add fibers.
                return Fibers_.ToArray();
            }
        }
    }

    /// <summary>
    ///     Removes the exited fibers.
    ///     Must be in locked.
    /// </summary>
    private static void RemoveExitedFibers()
    {
        // The list is replaced rather than edited in place, so this must run under FibersLock, as
        // both callers do.
        Fibers_ = Fibers_.Where(f => f is not null && !f.HasExited).ToList();
    }

    /// <summary>
    ///     Interrupts the fiber without waiting for it to be completed.
    /// </summary>
    public abstract void Interrupt();

    /// <summary>
    /// Waits the fiber to exit after the specified timeout.
    /// </summary>
    /// <param name="timeout">The timeout.</param>
    /// <returns>
    /// <c>true</c> if fiber ended within timeout, otherwise <c>false</c>.
    /// </returns>
    public abstract bool Wait(TimeSpan timeout);

    /// <summary>
    ///     Compares this fiber to another one, when no managed identifier is available.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>
    ///     <c>true</c> if equal, otherwise <c>false</c>
    /// </returns>
    protected abstract bool FiberEquals(Fiber other);

    /// <summary>
    ///     Returns a hash code for this fiber, when no managed identifier is available.
    /// </summary>
    /// <returns>
    ///     A hash code for this instance.
    /// </returns>
    protected abstract int FiberGetHashCode();

    /// <summary>
    ///     Jams the thread.
    /// </summary>
    /// <param name="thread">The thread.</param>
    /// <param name="tryEveryTimeSpan">The try every time span.</param>
    /// <param name="extraKill">An extra abort that can be performed on exit.</param>
    private bool TryJam(Thread thread, TimeSpan tryEveryTimeSpan, Action? extraKill)
    {
        // The extra kill runs before the interrupt so that any blocking resource it releases can
        // let the thread reach an interruptible point.
        extraKill?.Invoke();
        thread.Interrupt();
        // Polls in 100 ms steps: a 5 second span gives at most 50 checks. Success means the thread
        // is no longer alive or this fiber reports HasExited.
        for (var waited = 0; waited < tryEveryTimeSpan.TotalMilliseconds; waited += 100)
        {
            if (!thread.IsAlive || HasExited)
                return true;
            Sleep(100);
        }

        return false;
    }

    /// <summary>
    ///     Interrupts the specified managed thread.
    /// </summary>
    /// <param name="managedThread">The managed thread.</param>
    /// <param name="extraAbort">Extra abort method, if any.</param>
    protected void Interrupt(Thread managedThread, Action? extraAbort)
    {
        // The result of TryJam is ignored, so this returns after at most about 5 seconds whether
        // or not the thread has stopped.
        TryJam(managedThread, UnitsUtility.Seconds(5), extraAbort);
    }

    /// <summary>
    ///     Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///     <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Fiber);
    }

    /// <summary>
    ///     Equalses the specified other.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns>
    ///     <c>true</c> if equal, otherwise <c>false</c>
    /// </returns>
    public bool Equals(Fiber? other)
    {
        if (other is null)
            return false;
        // The managed ID is compared only when both sides have one; otherwise the comparison falls
        // back to the derived FiberEquals.
        if (ManagedID.HasValue)
            if (other.ManagedID.HasValue)
                return ManagedID.Value == other.ManagedID.Value;
        return FiberEquals(other);
    }

    /// <summary>
    ///     Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // The hash must follow the same rule as Equals, because fibers with a managed ID compare
        // by that ID alone.
        if (!ManagedID.HasValue)
            return FiberGetHashCode();
        return ManagedID.GetHashCode();
    }

    /// <summary>
    ///     Implements the operator ==.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>
    ///     The result of the operator.
    /// </returns>
    public static bool operator ==(Fiber? left, Fiber? right)
    {
        // Two nulls are equal; a null and a fiber are not.
        if (left is not null)
            return left.Equals(right);
        return right is null;
    }

    /// <summary>
    ///     Implements the operator !=.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>
    ///     The result of the operator.
    /// </returns>
    public static bool operator !=(Fiber? left, Fiber? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Fires when fiber needs to know culture.
    /// </summary>
    public static event EventHandler<FiberCultureEventArgs>? GettingCulture
    {
        add
        {
            // Lock-free add: the combined delegate is published only if _gettingCulture is still
            // the value that was read; otherwise the loop retries with the newer value, so
            // concurrent subscribers are not lost.
            var gettingCulture = _gettingCulture;
            EventHandler<FiberCultureEventArgs>? previousGettingCulture;
            do
            {
                previousGettingCulture = gettingCulture;
                var newGettingCulture = (EventHandler<FiberCultureEventArgs>?)Delegate.Combine(previousGettingCulture, value);
                gettingCulture = Interlocked.CompareExchange(ref _gettingCulture, newGettingCulture, previousGettingCulture);
            } while (!ReferenceEquals(gettingCulture, previousGettingCulture));
        }
        remove
        {
            // Removal uses the same compare-and-swap retry loop as add, so it cannot overwrite a
            // concurrent subscription.
            var gettingCulture = _gettingCulture;
            EventHandler<FiberCultureEventArgs>? previousGettingCulture;
            do
            {
                previousGettingCulture = gettingCulture;
                var newGettingCulture = (EventHandler<FiberCultureEventArgs>?)Delegate.Remove(previousGettingCulture, value);
                gettingCulture = Interlocked.CompareExchange(ref _gettingCulture, newGettingCulture, previousGettingCulture);
            } while (!ReferenceEquals(gettingCulture, previousGettingCulture));
        }
    }

    /// <summary>
    /// Gets the culture.
    /// </summary>
    /// <param name="cultureInfo">The culture information.</param>
    /// <param name="uiCultureInfo">The user interface culture information.</param>
    /// <returns></returns>
    public static (CultureInfo cultureInfo, CultureInfo uiCultureInfo) GetCulture(CultureInfo? cultureInfo = default, CultureInfo? uiCultureInfo = default)
    {
        // Explicit arguments take precedence over the thread's cultures; the handlers may then
        // replace either value in args.
        var args = new FiberCultureEventArgs
        {
            CurrentCulture = cultureInfo ?? Thread.CurrentThread.CurrentCulture,
            CurrentUICulture = uiCultureInfo ?? Thread.CurrentThread.CurrentUICulture
        };
        // Sender is null because this is a static event; with no subscribers the starting values
        // are returned unchanged.
        _gettingCulture.Raise(null, args);
        return (args.CurrentCulture, args.CurrentUICulture);
    }

    /// <summary>
    /// Gets the fiber culture.
    /// </summary>
    public static CultureInfo CurrentCulture
    {
        get
        {
            var (cultureInfo, _) = GetCulture();
            // The thread culture is assigned only when it differs, so later calls that skip
            // Fiber.CurrentCulture still see the resolved value.
            if (!Equals(cultureInfo, Thread.CurrentThread.CurrentCulture))
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            return cultureInfo;
        }
    }

    /// <summary>
    /// Gets the fiber user interface culture.
    /// </summary>
    public static CultureInfo CurrentUICulture
    {
        get
        {
            var (_, uiCultureInfo) = GetCulture();
            // Same write-back rule as CurrentCulture, applied to the UI culture.
            if (!Equals(uiCultureInfo, Thread.CurrentThread.CurrentUICulture))
                Thread.CurrentThread.CurrentUICulture = uiCultureInfo;
            return uiCultureInfo;
        }
    }

    #region Useful fiber stuff

    /// <summary>
    ///     Starts an "action" at regular intervals until it is disposed.
    /// </summary>
    /// <param name="callback">The callback to be called regularly.</param>
    /// <param name="every">The period.</param>
    /// <param name="baseName">Name.</param>
    /// <param name="dispose">
    ///     If set to <c>true</c> stoppers will dispose.
    ///     Otherwise, they will "stop".
    /// </param>
    /// <returns>A stopper to stop execution</returns>
    public static IDisposable? StartEvery(Action callback, TimeSpan every, string baseName, bool dispose = true)
    {
        // A GUID suffix keeps keys unique, so callers may pass the same baseName many times
        // without replacing each other's callbacks.
        var name = $"{baseName}-{Guid.NewGuid()}";
        // if Every is used by this time, then hook on Domain Unload to interrupt everything
        if (!_everyDomainUnloadHooked)
        {
            AppDomain.CurrentDomain.DomainUnload += (_, _) => InterruptAll();
            _everyDomainUnloadHooked = true;
        }

        lock (Every)
        {
            // The context is cloned at registration time, so every run of the callback sees the
            // registering fiber's context as it was then, not as it is later.
            Every[name] = new EveryCallback
            {
                Action = callback,
                Interval = every,
                SavedContext = Current.Context.Clone()
            };
            // this is very good to debug
            if (Every.Count > 20)
                Log9.WriteDebug($"Fiber.{nameof(Every)} list has {Every.Count} callbacks");
            // A single scheduler fiber serves all callbacks and is created only when none is
            // running; it is cleared again when the list becomes empty.
            _everyFiber ??= Start("Fiber.Every", EveryThreadMethod);
        }

        // With dispose false nothing is returned, so the callback can only be removed by
        // InterruptAll.
        return dispose ? Utility.Disposable.Create(RemoveEvery, name) : null;
    }

    /// <summary>
    /// Removes the specified name from <see cref="Every"/> list.
    /// </summary>
    /// <param name="name">The name.</param>
    private static void RemoveEvery(string name)
    {
        lock (Every)
            Every.Remove(name);
    }

    /// <summary>
    /// Interrupts all fibers "Every".
    /// </summary>
    public static void InterruptAll()
    {
        // Only the callbacks are removed; the scheduler fiber notices the empty list after its
        // next sleep and exits.
        lock (Every)
            Every.Clear();
    }

    /// <summary>
    /// Method of the "Every" thread.
    /// </summary>
    private static void EveryThreadMethod()
    {
        try
        {
            // An interrupt is the normal way to stop this fiber, so it is absorbed rather than
            // reported.
            EveryThreadMethodLoop();
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    /// <summary>
    /// Inner loop of the "Every" thread.
    /// </summary>
    private static void EveryThreadMethodLoop()
    {
        while (true)
        {
            IList<EveryCallback> everyInfos;
            TimeSpan minSleepTime;
            lock (Every)
            {
                everyInfos = Every.Values.ToArray();
                // Sleep length is the smallest interval, capped at 60 seconds: intervals of 5 s
                // and 2 min give a 5 s sleep; an empty list gives 60 s.
                minSleepTime = everyInfos.Aggregate(UnitsUtility.Seconds(60), (a, b) => b.Interval < a ? b.Interval : a);
            }

            // Sleeping comes before the empty check, so an idle scheduler lingers up to 60 seconds
            // before exiting.
            Sleep(minSleepTime);
            if (everyInfos.Count == 0)
            {
                // A StartEvery call made since the snapshot found this scheduler still set, so it
                // is served by the next pass.
                lock (Every)
                {
                    if (Every.Count != 0)
                        continue;
                    _everyFiber = null;
                }
                break;
            }

            // get all in queue now
            var now = Now.DateTimeUtc;
            foreach (var everyInfo in everyInfos)
            {
                // LastRun starts at DateTime.MinValue, so a new callback is due on the first pass
                // after the first sleep.
                var sleptFor = now - everyInfo.LastRun;
                // it is time?
                if (sleptFor < everyInfo.Interval)
                    continue;
                // Each due callback gets its own background thread, so a hung callback cannot keep
                // the process alive.
                var everyInfoThread = new Thread(() => ExecuteEveryInfo(everyInfo, now))
                {
                    IsBackground = true
                };
                everyInfoThread.Start();
                // Callbacks run one after another; the scheduler waits up to 10 minutes for each,
                // so one slow callback delays every other one.
                if (everyInfoThread.Join(UnitsUtility.Minutes(10)))
                    continue;

                Log9.WriteWarning($"Interrupting Fiber.{nameof(Every)} thread: {everyInfo}");
                // The interrupt only takes effect when the callback reaches a blocking call; a
                // callback that never blocks keeps running.
                everyInfoThread.Interrupt();
            }
        }
    }

    /// <summary>
    /// Executes the every information action.
    /// </summary>
    /// <param name="everyInfo">The every information.</param>
    /// <param name="now">Now.</param>
    private static void ExecuteEveryInfo(EveryCallback everyInfo, DateTime now)
    {
        // LastRun is set to the scheduled time before the action runs, so a failing callback still
        // waits a full interval before its next try.
        everyInfo.LastRun = now;
        var context = Current._context;
        try
        {
            // Swapping the thread fiber's context lets the callback read the registering fiber's
            // context; the finally block restores the previous one even if the action throws.
            Current._context = everyInfo.SavedContext;
            everyInfo.Action();
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            // Exceptions are reported through UnhandledException with a null sender instead of
            // ending the callback thread.
            UnhandledException.Raise(null, new UnhandledExceptionEventArgs(ex, false));
        }
        finally
        {
            Current._context = context;
        }
    }

    #endregion

    #region ForEach in parallel

    /// <summary>
    /// Does a foreach on all items, running a method on each item.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="action">The action.</param>
    /// <param name="mode">Parallel mode.</param>
    /// <param name="maximumThreadsCount">Maximum threads count.</param>
    public static void ForEach<TItem>(IEnumerable<TItem> items, Action<TItem> action, FiberParallelMode mode = FiberParallelMode.Parallel, int? maximumThreadsCount = null)
    {
        // Without the Parallel flag, items run in order on the calling thread and the other flags
        // are ignored.
        if (mode.HasFlag(FiberParallelMode.Parallel))
            ThreadingForEach(items, action, mode, maximumThreadsCount);
        else
            items.ForEach(action);
    }

    /// <summary>
    /// Does a foreach in multithreaded mode.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="action">The action.</param>
    /// <param name="mode">Parallel mode.</param>
    /// <param name="maximumThreadsCount">Maximum threads count.</param>
    private static void ThreadingForEach<TItem>(IEnumerable<TItem> items, Action<TItem> action, FiberParallelMode mode, int? maximumThreadsCount)
    {
        // Unless PreserveCurrentThread is set, the calling thread also works through items
        // alongside the worker threads.
        var useCurrentThread = !mode.HasAny(FiberParallelMode.PreserveCurrentThread);
        using var parallelContext = new CollectionParallelContext<TItem>(items, action);
        ThreadingForEach(parallelContext, maximumThreadsCount, useCurrentThread);
    }

    /// <summary>
    /// Does a foreach in multithreaded mode.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="parallelContext">The parallel context.</param>
    /// <param name="maximumThreadsCount">Maximum threads count.</param>
    /// <param name="useCurrentThread">if set to <c>true</c> current thread continues work.</param>
    public static void ThreadingForEach<TItem>(ParallelContext<TItem> parallelContext, int? maximumThreadsCount = null, bool useCurrentThread = false)
    {
        // The returned handle is disposed at once, so this call blocks for as long as that
        // disposal waits on the parallel run.
        using (parallelContext.Run(useCurrentThread, maximumThreadsCount))
        { }
    }

    #endregion

    #region Locking and sleeping

    /// <summary>
    ///     Sleeps the specified millisecond.
    /// </summary>
    /// <param name="milliseconds">The millisecond.</param>
    // ReSharper disable once MemberCanBePrivate.Global
    public static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }

    /// <summary>
    ///     Sleeps the specified time span.
    /// </summary>
    /// <param name="timeSpan">The time span.</param>
    public static void Sleep(TimeSpan timeSpan)
    {
        Thread.Sleep(timeSpan);
    }

    /// <summary>
    ///     Sleeps until the specified condition is met.
    /// </summary>
    /// <param name="condition">The condition.</param>
    /// <param name="maxSleepSlice">The maximum sleep slice.</param>
    /// <param name="timeout">The timeout.</param>
    /// <exception cref="System.TimeoutException" />
    public static void SleepUntil(Func<bool> condition, TimeSpan maxSleepSlice, TimeSpan timeout)
    {
        // The sleep starts at 0 ms and grows by 1 ms per failed check up to maxSleepSlice, so a
        // condition that becomes true soon is caught quickly.
        var millisecondsTimeout = 0;
        var started = Now.DateTimeUtc;
        var maxMillisecondsTimeout = maxSleepSlice.TotalMilliseconds;
        while (!condition())
        {
            if (millisecondsTimeout < maxMillisecondsTimeout)
                millisecondsTimeout++;
            // The timeout is checked only after a failed condition, so a condition already true
            // returns even with a zero timeout.
            if (Now.DateTimeUtc - started >= timeout)
                throw new TimeoutException();
            Sleep(millisecondsTimeout);
        }
    }

    #endregion

    #region Every stuff

    /// <summary>
    /// Every info.
    /// </summary>
    private sealed class EveryCallback
    {
        /// <summary>
        /// The callback.
        /// </summary>
        public Action Action;
        /// <summary>
        /// The period.
        /// </summary>
        public TimeSpan Interval;
        /// <summary>
        /// The last executed date time.
        /// </summary>
        public DateTime LastRun;
        /// <summary>
        /// The context to restore before execution.
        /// </summary>
        public FiberContext SavedContext;
    }

    #endregion

    #region ThreadContext extras

    /// <summary>
    /// A wrapper around <see cref="Fiber"/> as a <see cref="IThreadContext"/>.
    /// Hooked to be used as a <see cref="ThreadContext"/> in <see cref="GalrozaOne.Http"/>.
    /// </summary>
    private sealed class FiberThreadContext : IThreadContext
    {
        /// <summary>
        /// The fiber.
        /// </summary>
        private readonly Fiber _fiber;
        /// <summary>
        /// Initializes a new instance of the <see cref="Fiber.FiberThreadContext"/> class.
        /// </summary>
        /// <param name="fiber">The fiber.</param>
        public FiberThreadContext(Fiber fiber)
        {
            this._fiber = fiber;
        }
        /// <inheritdoc />
        public IThreadContext ApplyToCurrent()
        {
            // ApplyToCurrent gives the calling thread's fiber a copy of the wrapped fiber's
            // context and returns a wrapper for that receiving fiber.
            var currentFiber = Current;
            _fiber.CloneContext(currentFiber);
            return new FiberThreadContext(currentFiber);
        }
    }

    #endregion
}
