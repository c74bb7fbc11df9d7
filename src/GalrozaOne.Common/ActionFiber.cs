/// <summary>
/// Runs a delegate on its own background thread and exposes that thread as a fiber. The constructor
/// stores the delegate and its arguments, then creates and starts the thread. The thread enters
/// ThreadMain, which hands off to RunFiber. RunFiber makes this the current fiber, records the
/// native thread id, invokes the delegate and always marks the fiber exited. Liveness, waiting,
/// interruption, equality and hashing all defer to the wrapped thread. The native id is written on
/// the new thread and may be read from others before it is set.
/// </summary>
internal sealed class ActionFiber : NotifyingFiber
{
    private readonly System.Threading.Thread thread;
    /// <summary>
    /// Stays 0 until RunFiber records the id on the new thread.
    /// </summary>
    private int nativeThreadId;

    #region Constructors

    internal ActionFiber(System.Delegate start, object[] parameters, string name, int? stackSize = null, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal)
    {
        // FiberStart and FiberParameters must be assigned before thread.Start below, otherwise
        // RunFiber could see a null FiberStart and throw.
        FiberStart = start;
        FiberParameters = parameters;
        // A null stackSize falls back to Fiber.DefaultStackSize.
        int maxStackSize = stackSize ?? GalrozaOne.Threading.Fiber.DefaultStackSize;
        thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadMain), maxStackSize)
        {
            Name = name,
            IsBackground = true,
            Priority = priority
        };
        // Starting here means RunFiber may already be running before the constructor returns.
        thread.Start();
    }

    #endregion

    #region Properties

    #region NativeID

    public override int? NativeID
    {
        get
        {
            // Never null: before RunFiber has recorded the id this returns 0, not an empty value.
            return nativeThreadId;
        }
    }

    #endregion
    #region ManagedID

    protected override int? ManagedID
    {
        get
        {
            return thread.ManagedThreadId;
        }
    }

    #endregion
    #region HasExited

    public override bool HasExited
    {
        get
        {
            // A dead thread counts as exited even if the base flag was never set; a live thread
            // defers to that flag, which MarkExited sets, so this can report true while the thread
            // is still finishing its finally block.
            if (!IsThreadAlive())
                return true;
            return base.HasExited;
        }
        protected set
        {
            base.HasExited = value;
        }
    }

    #endregion
    #endregion

    #region Methods

    private bool IsThreadAlive()
    {
        // A null thread is treated as alive, which leaves the answer to the base HasExited flag.
        if (thread == null)
            return true;
        return thread.IsAlive;
    }

    #region Name

    public override string Name
    {
        get
        {
            if (thread == null)
                return "";
            return thread.Name;
        }
    }

    #endregion
    #region PlatformProvider

    private static GalrozaOne.Diagnostic.IProcessProvider GetProcessProvider()
    {
        return GalrozaOne.Information.Platform.PlatformProvider.GetImplementation<GalrozaOne.Diagnostic.IProcessProvider>();
    }

    #endregion
    #region FiberMain

    protected void RunFiber(GalrozaOne.Threading.FiberContext context)
    {
        try
        {
            if (FiberStart == null)
                throw new System.ArgumentException("FiberStart");
            GalrozaOne.Threading.Fiber.Current = this;
            // Read on the running thread itself, so the id names this fiber's thread rather than
            // the thread that created it.
            nativeThreadId = GetProcessProvider().GetNativeCurrentThreadID();
            // DynamicInvoke wraps any exception the delegate throws in TargetInvocationException,
            // which is unwrapped in the catch below.
            FiberStart.DynamicInvoke(FiberParameters);
        }
        catch (System.Threading.ThreadInterruptedException)
        {
        }
        catch (System.Threading.ThreadAbortException)
        {
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            // Interrupts and aborts thrown inside the delegate arrive wrapped and end the fiber
            // quietly; any other inner exception is reported as itself rather than as the wrapper.
            System.Exception inner = e.InnerException;
            if (inner is System.Threading.ThreadInterruptedException)
                return;
            if (inner is System.Threading.ThreadAbortException)
                return;
            GalrozaOne.Threading.Fiber.RaiseUnhandledException(this, inner);
        }
        catch (System.Exception e)
        {
            GalrozaOne.Threading.Fiber.RaiseUnhandledException(this, e);
        }
        finally
        {
            // Runs on every path, including the quiet returns above, so HasExited can become true.
            MarkExited();
        }
    }

    #endregion
    #region InterruptInternal

    public override void Interrupt()
    {
        Interrupt(thread, null);
    }

    #endregion
    #region WaitInternal

    public override bool Wait(System.TimeSpan timeout)
    {
        // Follows Thread.Join: true if the thread ended within the timeout, false otherwise.
        return thread.Join(timeout);
    }

    #endregion
    #region FiberEquals

    protected override bool FiberEquals(GalrozaOne.Threading.Fiber other)
    {
        ActionFiber otherFiber = other as ActionFiber;
        // Two fibers are equal only when both are ActionFibers on the same managed thread; any
        // other fiber type compares unequal.
        if (otherFiber != null)
            return otherFiber.thread.ManagedThreadId == thread.ManagedThreadId;
        return false;
    }

    #endregion
    #region FiberGetHashCode

    protected override int FiberGetHashCode()
    {
        // Hashes the same managed thread id that FiberEquals compares, keeping the two consistent.
        return thread.ManagedThreadId.GetHashCode();
    }

    #endregion
    #region ExistsManaged

    public bool ThreadExistsInProcess()
    {
        System.Threading.Thread currentThread = thread;
        if (currentThread == null)
            return true;
        // Takes a snapshot of the OS thread list at call time and matches it against the recorded
        // native id.
        System.Collections.Generic.IEnumerable<System.Diagnostics.ProcessThread> threads = System.Linq.Enumerable.OfType<System.Diagnostics.ProcessThread>(System.Diagnostics.Process.GetCurrentProcess().Threads);
        int threadId = nativeThreadId;
        return System.Linq.Enumerable.Any(threads, t => t.Id == threadId);
    }

    #endregion
    #region ThreadStart

    private void ThreadMain()
    {
        RunFiber(GalrozaOne.Threading.Fiber.Current.Context);
    }

    #endregion

    #endregion
}
