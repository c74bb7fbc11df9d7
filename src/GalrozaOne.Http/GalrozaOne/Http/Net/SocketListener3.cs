using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalrozaOne.Http.Thread;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http.Net;

using Thread = System.Threading.Thread;

/// <summary>
/// Socket Listener (pure .Net version, not using http.sys)
/// </summary>
/// <seealso cref="System.IDisposable" />
public class SocketListener3 : IDisposable, IListener
{
    /// <summary>
    /// The logger
    /// </summary>
    private readonly Action<bool, string> _logger; // log as error if true

    /// <summary>
    /// The use thread pool
    /// </summary>
    private readonly bool _useThreadPool;

    /// <summary>
    /// Indicates that listener sockets are watched and dropped when inactive
    /// </summary>
    private readonly bool _checkDeadSocketThread;

    /// <summary>
    /// Whether we are listening
    /// </summary>
    private bool _listening;

    /// <summary>
    /// Sleep duration between polls
    /// </summary>
    private readonly TimeSpan PollingSleepDuration = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The thread context: this object can executed actions and functions
    /// in the context of the thread that created the thread context
    /// </summary>
    private readonly IThreadContext _threadContext;

    /// <summary>
    /// Time span above which thread spans will make out
    /// This is a preventive action, to prevent infinite threads
    /// </summary>
    private readonly TimeSpan _threadSpanTimeOut;

    /// <summary>
    /// The thread monitoring for inactive socket listeners
    /// </summary>
    private Thread _inactiveSocketMonitoringThread;

    /// <summary>
    /// Socket listener indexed by address and port
    /// </summary>
    private readonly IDictionary<EndPoint, SocketListenerUsage> _socketListeners = new System.Collections.Concurrent.ConcurrentDictionary<EndPoint, SocketListenerUsage>();

    /// <summary>
    /// The lock used wen: socket listener is null and we must create a new one
    /// </summary>
    private readonly object _socketListenerCreationLockObject = new();

    /// <summary>
    /// The thread collection
    /// </summary>
    private readonly IList<Thread> _threads = new List<Thread>();

    /// <summary>
    /// The threads running with their expiry date
    /// </summary>
    private readonly IDictionary<int, RunningThread> _runningThreads = new Dictionary<int, RunningThread>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SocketListener3"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="port">The port to listen on.</param>
    /// <param name="ssl">ssl</param>
    /// <param name="allowIPv6">IPv6 if available, otherwise IPv4</param>
    /// <param name="useThreadPool">if set to <c>true</c> [use thread pool]</param>
    /// <param name="checkDeadSocketThread">if set to <c>true</c> [check dead socket thread].</param>
    /// <param name="threadContext">The thread context.</param>
    /// <param name="threadSpanStartDelay">delay under which a thread that is newly started won't be timed out</param>
    public SocketListener3(Action<bool, string> logger,
        int? port = null, bool ssl = false, bool allowIPv6 = true,
        bool useThreadPool = true, bool checkDeadSocketThread = true,
        IThreadContext threadContext = null,
        TimeSpan? threadSpanStartDelay = null)
    {
        _logger = logger;
        _useThreadPool = useThreadPool;
        _checkDeadSocketThread = checkDeadSocketThread;
        // threadSpanStartDelay is the initial lifetime given to each worker before it is aborted.
        // The default is 30 minutes.
        _threadSpanTimeOut = threadSpanStartDelay ?? TimeSpan.FromMinutes(30);
        _threadContext = threadContext;
        if (port != null)
        {
            // An IPv6 any-address is preferred when the OS supports IPv6. Otherwise IPv4 any is
            // used.
            if (allowIPv6 && SupportsIPv6())
                Register(IPAddress.IPv6Any, port.Value, ssl);
            else
                Register(IPAddress.Any, port.Value, ssl);
        }
    }

    /// <summary>
    /// Definition of the thread/object expiry
    /// </summary>
    /// <value>
    /// The expiry.
    /// </value>
    public Func<long, DateTime, bool> Expiry { get; set; }

    /// <summary>
    /// Stops the inactivity monitoring.
    /// </summary>
    public virtual void Dispose()
    {
        Abort();
    }

    /// <summary>
    /// Tests whether environment support IPv6
    /// </summary>
    /// <returns>true if supports ipv6</returns>
    private static bool SupportsIPv6()
    {
        return Socket.OSSupportsIPv6;
    }

    /// <summary>
    /// Registers an IP address/port and SSL
    /// </summary>
    /// <param name="ipAddress">The ip address.</param>
    /// <param name="port">The port.</param>
    /// <param name="ssl">if set to <c>true</c> [SSL].</param>
    /// <exception cref="System.Net.Sockets.SocketException"></exception>
    public void Register(IPAddress ipAddress, int port, bool ssl)
    {
        var endPoint = new EndPoint(ipAddress, port, ssl);
        // Registering the same endpoint twice is a no-op. The socket is created and bound before
        // the entry is added, so a bind failure throws and nothing is registered.
        if (!_socketListeners.ContainsKey(endPoint))
        {
            var socketListenerUsage = new SocketListenerUsage();
            CreateListenSocket(socketListenerUsage, endPoint);
            _socketListeners[endPoint] = socketListenerUsage;
        }
    }

    /// <summary>
    /// Tries to register an EndPoint
    /// </summary>
    /// <param name="ipAddress">The ip address.</param>
    /// <param name="port">The port.</param>
    /// <param name="ssl">if set to <c>true</c> [SSL].</param>
    /// <returns></returns>
    public bool TryRegister(IPAddress ipAddress, int port, bool ssl)
    {
        try
        {
            Register(ipAddress, port, ssl);
            return true;
        }
        catch (SocketException)
        {
        }

        return false;
    }

    /// <summary>
    /// Starts listen and dispatch
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <exception cref="System.Net.Sockets.SocketException"></exception>
    public virtual void StartListen(ListenerConnect dispatch)
    {
        _listening = true;
        if (_inactiveSocketMonitoringThread is null)
        {
            // One inactivity monitor is shared by all endpoints and is started only on the first
            // StartListen.
            _inactiveSocketMonitoringThread = CreateThread("Socket.Inactivity", WatchInactiveSockets, true, _threadContext);
        }

        CreateListeners(dispatch, _threadContext);
    }

    /// <summary>
    /// Creates a socket listener per endpoint with a watcher
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="threadContext">The thread context.</param>
    /// <param name="threadNameSuffix">Suffix for the thread name</param>
    protected void CreateListeners(ListenerConnect dispatch, IThreadContext threadContext, string threadNameSuffix = "")
    {
        // One watcher thread is created per endpoint registered at this moment. Endpoints
        // registered later are not listened on until CreateListeners runs again.
        _threads.AddRange(_socketListeners.Keys.Select(endPoint =>
            CreateThread("Watch" + endPoint.IPEndPoint.ToDisplayString() + threadNameSuffix, (e) => ListenerWatcher(dispatch, endPoint, threadNameSuffix, e), true, threadContext)));
    }

    /// <summary>
    /// Creates a new thread, IO or CPU
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="action">The action.</param>
    /// <param name="priority">Thread priority</param>
    /// <param name="threadContext">The thread context.</param>
    /// <returns>
    /// The thread just created.
    /// </returns>
    static private Thread CreateThread(string name, Action<IThreadContext> action, bool priority, IThreadContext threadContext)
    {
        // maximum stack size is 256 KiB
        // see https://docs.microsoft.com/en-us/troubleshoot/developer/visualstudio/cpp/language-compilers/thread-stack-size
        const int MaximumStackSize = 256 * 1024;
        var thread = new Thread(() => action(threadContext?.ApplyToCurrent()), MaximumStackSize)
        {
            Name = name,
            IsBackground = true
        };
        if (priority)
            thread.Priority = ThreadPriority.Highest;
        thread.Start();
        return thread;
    }

    /// <summary>
    /// Aborts a thread gracefully
    /// </summary>
    /// <param name="thread">The thread.</param>
    static private void Abort(Thread thread)
    {
        // Escalation steps: one immediate interrupt; then up to ten interrupts 100 ms apart (about
        // 1 s); then a forced abort. Each step stops as soon as the thread is no longer alive.
        if (!TryDo(thread, t => t.Interrupt(), TimeSpan.Zero, 1))
            if (!TryDo(thread, t => t.Interrupt(), TimeSpan.FromMilliseconds(100), 10))
                if (!TryDo(thread, t => t.ForceAbort(), TimeSpan.FromMilliseconds(100), 1))
                    return;
    }

    /// <summary>
    /// Tries to perform a thread operation, and wait until thread is stopped
    /// </summary>
    /// <param name="thread">The thread.</param>
    /// <param name="instruction">The instruction.</param>
    /// <param name="delay">The delay.</param>
    /// <param name="retryCount">The retry count.</param>
    /// <returns>true if the thread is dead (it has ended if was alive)</returns>
    private static bool TryDo(Thread thread, Action<Thread> instruction, TimeSpan delay, int retryCount)
    {
        // Each attempt sleeps before acting and returns right after the first instruction that
        // does not throw, reporting whether the thread ended. Only an exception leads to another
        // attempt, and a dead thread returns true without acting.
        for (var i = 0; i < retryCount; i++)
        {
            try
            {
                if (thread.IsAlive)
                {
                    Thread.Sleep(delay);
                    instruction(thread);
                    return !thread.IsAlive;
                }

                return true;
            }
            catch
            {
                // we caught an exception:
                // the loop will repeat if retryCount
            }
        }

        return false;
    }

    /// <summary>
    /// Starts a worker for a single request, dispatching it to given delegate
    /// </summary>
    /// <param name="name">The name of thread</param>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="threadContext">The thread context.</param>
    protected virtual void StartWorker(string name, Action<IThreadContext> dispatcher, IThreadContext threadContext)
    {
        if (_useThreadPool)
            ThreadPool.QueueUserWorkItem(_ => dispatcher(threadContext?.ApplyToCurrent()));
        else
            CreateThread(name, dispatcher, false, threadContext);
    }

    /// <summary>
    /// Starts a worker for a single request, dispatching it to given delegate
    /// </summary>
    /// <typeparam name="TArg">The argument type to pass to the dispatcher</typeparam>
    /// <param name="name">The name of thread</param>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="arg">The argument</param>
    /// <param name="threadContext">The thread context.</param>
    protected virtual void StartWorker<TArg>(string name, Action<TArg, IThreadContext> dispatcher, TArg arg, IThreadContext threadContext)
    {
        StartWorker(name, e =>
        {
            try
            {
                dispatcher(arg, e);
            }
            catch
            {
            }
        }, threadContext);
    }

    /// <summary>
    /// Aborts the running threads whose span has expired
    /// </summary>
    /// <param name="threadContext">The thread context.</param>
    private void WatchInactiveSockets(IThreadContext threadContext)
    {
        try
        {
            while (true)
            {
                // Expired workers are checked once a minute, so a worker may overrun its expiry by
                // up to a minute.
                Thread.Sleep(TimeSpan.FromMinutes(1));
                // Expiry is compared in UTC, which matches the times written by ExtendThreadSpan.
                try
                {
                    var currentTime = DateTime.UtcNow;
                    // remove threads that have expired
                    RunningThread[] expiredThreads;
                    // Expired entries are removed under the lock, but the threads are aborted
                    // outside it. Aborting can wait over a second per thread, and holding the lock
                    // that long would block workers starting or ending spans.
                    lock (_runningThreads)
                    {
                        expiredThreads = _runningThreads.Values.Where(t => t.ExpiryTime < currentTime).ToArray();
                        foreach (var expiredThread in expiredThreads)
                            _runningThreads.Remove(expiredThread.Thread.ManagedThreadId);
                    }
                    foreach (var expiredThread in expiredThreads)
                        Abort(expiredThread.Thread);
                }
                catch
                {
                }
            }
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    /// <summary>
    /// Gets a socket.
    /// When in error, it drops and calls to create (hence, next usage will re-create)
    /// </summary>
    /// <param name="endPoint">The end point.</param>
    /// <param name="socketListenerUsage">Socket listener</param>
    /// <returns></returns>
    /// <exception cref="System.ObjectDisposedException">Socket use not found</exception>
    private Socket GetSocket(EndPoint endPoint, out SocketListenerUsage socketListenerUsage)
    {
        if (!_socketListeners.TryGetValue(endPoint, out socketListenerUsage))
            throw new ObjectDisposedException("Socket use not found");

        // An expired listener is replaced by setting null, which also closes the old socket. The
        // creation below then builds a fresh one bound to the same endpoint.
        if (IsExpired(socketListenerUsage))
            socketListenerUsage.SetSocket(null);

        // This is double-checked creation: several listen threads for the same usage may see null
        // at once, and only one may bind the endpoint.
        if (socketListenerUsage.Socket is null)
            lock (_socketListenerCreationLockObject)
                if (socketListenerUsage.Socket is null)
                    CreateListenSocket(socketListenerUsage, endPoint);
        return socketListenerUsage.Socket;
    }

    /// <summary>
    /// Drops the socket and triggers re-init in further usages
    /// </summary>
    /// <param name="endPoint">The end point.</param>
    private void DropSocket(EndPoint endPoint)
    {
        if (!_socketListeners.TryGetValue(endPoint, out var socketListenerUsage))
            return;
        var socket = socketListenerUsage.Socket;
        if (socket is null)
            return;
        socket.TryShutdownAndClose();
        socketListenerUsage.SetSocket(null);
    }

    /// <summary>
    /// Determines whether the specified endpoint is expired.
    /// </summary>
    /// <param name="socketListenerUsage">The endpoint.</param>
    /// <returns>
    ///   <c>true</c> if the specified endpoint is expired; otherwise, <c>false</c>.
    /// </returns>
    private bool IsExpired(SocketListenerUsage socketListenerUsage)
    {
        var expiry = Expiry;
        return expiry is not null && expiry(socketListenerUsage.UsageCount, socketListenerUsage.CreateTime);
    }

    /// <summary>
    /// Creates the listen socket for a given end point.
    /// </summary>
    /// <param name="socketListenerUsage">The endpoint, original one.</param>
    /// <param name="originalEndPoint">The original end point.</param>
    private void CreateListenSocket(SocketListenerUsage socketListenerUsage, EndPoint originalEndPoint)
    {
        _logger(false, "creating listener for endpoint " + originalEndPoint.IPEndPoint.ToDisplayString());
        var socket = SocketUtility.Create(originalEndPoint.IPEndPoint, SocketType.Stream, ProtocolType.Tcp);
        socket.Bind(originalEndPoint.IPEndPoint);
        // Listen's backlog of 65,536 pending connections is capped by the operating system's own
        // limit.
        socket.Listen(64 * 1024);

        socketListenerUsage.SetSocket(socket);
    }

    /// <summary>
    /// Stops listening and runs.
    /// </summary>
    public void StopListen()
    {
        // Clearing the flag first makes listen loops exit at their next ShouldRun check. The
        // watcher threads are then interrupted, and that in turn aborts their listen threads.
        _listening = false;
        var threads = _threads.ToArray();
        _threads.Clear();
        threads.ForEach(Abort);
        _socketListeners.ForEach(e =>
        {
            // SetSocket(null) closes each listener socket, which unblocks any Accept still
            // pending.
            e.Value.SetSocket(null);
        });
        _socketListeners.Clear();
        Abort();
    }

    /// <summary>
    /// Determines whether this instance should run.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance should run; otherwise, <c>false</c>.
    /// </returns>
    private bool ShouldRun()
    {
        return _listening;
    }

    /// <summary>
    /// Kills the sub listen tread.
    /// </summary>
    private void Abort()
    {
        if (_inactiveSocketMonitoringThread is not null)
        {
            _inactiveSocketMonitoringThread.Interrupt();
            _inactiveSocketMonitoringThread = null;
        }
    }

    /// <summary>
    /// listen watcher
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    /// <param name="threadNameSuffix">Suffix for the thread name (endpoint is already there)</param>
    /// <param name="threadContext">The thread context.</param>
    protected void ListenerWatcher(ListenerConnect dispatch, EndPoint endPoint, string threadNameSuffix, IThreadContext threadContext)
    {
        Thread thread = null;
        // Each poll lasts PollingSleepDuration (1 s) and counts as activity, so a healthy listener
        // thread bumps the counter about five times per 5 s watch interval. An unchanged counter
        // means the listen thread is stuck, not merely idle.
        var pollSleepDuration = TimeSpan.FromTicks(PollingSleepDuration.Ticks * 5);

        try
        {
            var listenerActivity = new ListenerActivity();
            while (true)
            {
                // The listen thread is created only once per watcher. Later recovery happens
                // through socket replacement, not by creating new threads.
                if (thread is null) thread = CreateThread("Listen" + endPoint.IPEndPoint.ToDisplayString() + threadNameSuffix, _ => Listen(dispatch, endPoint, listenerActivity, threadContext), true, threadContext);

                var previousActivity = listenerActivity.Activity;
                while (true)
                {
                    Thread.Sleep(pollSleepDuration);

                    var currentActivity = listenerActivity.Activity;
                    // Dropping the socket closes it under the listen thread, whose blocked Poll or
                    // Accept then throws. Listen catches that, sets its socket to null and calls
                    // GetSocket again, which recreates the listener.
                    if (_checkDeadSocketThread && currentActivity == previousActivity)
                    {
                        var startTime = DateTime.UtcNow;
                        DropSocket(endPoint);
                        var duration = DateTime.UtcNow - startTime;

                        _logger(true, $"{DateTime.Now:s}: endpoint {endPoint.IPEndPoint.ToDisplayString()} invalidated after problem found in {duration}");

                        // Breaking only leaves the inner loop. The listen thread is not recreated
                        // here because thread is still non-null; only the socket is replaced.
                        break;
                    }

                    previousActivity = currentActivity;
                }
            }
        }
        catch (ThreadInterruptedException)
        {
            // Interrupting the watcher tears down the listen thread it owns. Without this,
            // StopListen would leave Listen threads running until they next check ShouldRun.
            if (thread is not null) Abort(thread);
        }
    }

    /// <summary>
    /// Listens and dispatches to worker
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    /// <param name="listenerActivity">Activity listener, i.e. check the socket is still working.</param>
    /// <param name="threadContext">The thread context.</param>
    protected void Listen(ListenerConnect dispatch, EndPoint endPoint, ListenerActivity listenerActivity, IThreadContext threadContext)
    {
        Socket socket = null;
        SocketListenerUsage socketListenerUsage = null;
        while (true)
        {
            try
            {
                if (!ShouldRun())
                    break;
                // The socket is cached across iterations and fetched again only after it is
                // cleared. Each failure path below sets it to null so that the next pass recreates
                // or re-reads the listener.
                socket ??= GetSocket(endPoint, out socketListenerUsage);
                // to make process stop, always check
                Socket workerSocket = null;
                try
                {
                    if (_checkDeadSocketThread)
                    {
                        // Poll takes microseconds, so 1 s becomes 1,000,000. A bounded wait lets
                        // the loop re-check ShouldRun and keep the activity counter moving when no
                        // clients connect.
                        if (socket.Poll((int)PollingSleepDuration.TotalMilliseconds * 1000, SelectMode.SelectRead))
                        {
                            // UsageCount is read by the Expiry delegate to decide when the listen
                            // socket must be recycled. It is incremented atomically because
                            // SetSocket resets it from other threads.
                            Interlocked.Increment(ref socketListenerUsage.UsageCount);

                            _logger(false, "incoming connection…");
                            workerSocket = socket.Accept();
                            _logger(false, "…from " + workerSocket.RemoteEndPoint.ToDisplayString());
                            listenerActivity.Increment();
                            StartWorker("Ax" + workerSocket.RemoteEndPoint.ToDisplayString(), ServeClient, new ClientContext { Socket = workerSocket, Dispatch = dispatch, Ssl = endPoint.Ssl }, threadContext);
                        }
                        else
                        {
                            // if the socket is dead, we'll call again GetSocket at the end
                            socket = null;
                            // An idle poll still counts as activity, because it proves the thread
                            // is alive. It keeps ListenerWatcher from dropping a working but quiet
                            // socket.
                            listenerActivity.Increment();
                        }
                    }
                    else // no check
                    {
                        // Without dead-socket checking, Accept blocks indefinitely. In that mode
                        // the loop sees StopListen only when a connection arrives or the socket is
                        // closed.
                        workerSocket = socket.Accept();
                        // Linger (true, 0) makes closing the accepted socket reset the connection
                        // immediately instead of waiting for unsent data.
                        workerSocket.LingerState = new LingerOption(true, 0);
                        _logger(false, "incoming connection from " + workerSocket.RemoteEndPoint.ToDisplayString());
                        listenerActivity.Increment();
                        StartWorker("Ax" + workerSocket.RemoteEndPoint.ToDisplayString(), ServeClient, new ClientContext { Socket = workerSocket, Dispatch = dispatch, Ssl = endPoint.Ssl }, threadContext);
                    }
                }
                catch
                {
                    // If anything fails after Accept but before a worker owns the socket, it is
                    // closed here so the connection does not leak. The exception is then rethrown
                    // to the outer handlers.
                    if (workerSocket is not null) workerSocket.TryShutdownAndClose();
                    throw;
                }
            }
            catch (ThreadInterruptedException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                _logger(true, "Listener socket is disposed before accepting it");
                try { DropSocket(endPoint); } catch { }
                socket = null;
            }
            catch (Exception)
            {
                socket = null;
            }
        }
    }

    /// <summary>
    /// Serves the client.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="threadContext">The thread context.</param>
    private void ServeClient(ClientContext context, IThreadContext threadContext)
    {
        try
        {
            Socket workerSocket = context.Socket;
            _logger(false, "new thread for " + workerSocket.RemoteEndPoint.ToDisplayString());
            // The worker is registered with an expiry of _threadSpanTimeOut, which defaults to 30
            // minutes. It is unregistered on exit, so only workers that overrun are aborted by
            // WatchInactiveSockets.
            using (var threadSpan = BeginThreadSpan(_threadSpanTimeOut))
            {
                _logger(false, "dispatching " + workerSocket.RemoteEndPoint.ToDisplayString());
                // The dispatcher gets a callback that pushes its own expiry two hours past the
                // time of the call. Long transfers must call it to avoid being aborted.
                context.Dispatch(context.Socket, context.Ssl, new Action(threadSpan.ExtendThreadSpan));
            }
        }
        catch (ThreadInterruptedException)
        {
            // The interrupt is rethrown so a worker being aborted actually stops, rather than
            // being logged as an ordinary error.
            throw;
        }
        catch (ObjectDisposedException)
        {
            _logger(true, "Socket " + context.Socket.RemoteEndPoint.ToDisplayString() + " already closed");
        }
        catch (Exception ex)
        {
            _logger(true, $"Unknown error on {context.Socket.RemoteEndPoint.ToDisplayString()}: {ex}");
        }
    }

    /// <summary>
    /// Starts a thread span
    /// </summary>
    /// <param name="startDelay">delay</param>
    private ThreadSpan BeginThreadSpan(TimeSpan startDelay)
    {
        return new ThreadSpan(this, startDelay);
    }

    /// <summary>
    /// Extends the thread span to given time
    /// </summary>
    /// <param name="thread">The thread.</param>
    /// <param name="startDelay">delay</param>
    private void ExtendThreadSpan(Thread thread, TimeSpan startDelay)
    {
        lock (_runningThreads)
        {
            // Each extension replaces the entry rather than adding to it. Expiry is measured from
            // now, not from the previous expiry.
            var runningThread = new RunningThread(thread);
            runningThread.SetExpiryTime(DateTime.UtcNow + startDelay);
            _runningThreads[thread.ManagedThreadId] = runningThread;
        }
    }

    /// <summary>
    /// Ends a thread span
    /// </summary>
    private void EndThreadSpan(Thread thread)
    {
        lock (_runningThreads)
        {
            _runningThreads.Remove(thread.ManagedThreadId);
        }
    }

    /// <summary>
    /// Thread span object
    /// </summary>
    /// <seealso cref="IDisposable" />
    private sealed class ThreadSpan : IDisposable
    {
        private readonly SocketListener3 _parent;
        private readonly Thread _thread;

        public ThreadSpan(SocketListener3 parent, TimeSpan startDelay)
        {
            _parent = parent;
            _thread = Thread.CurrentThread;
            _parent.ExtendThreadSpan(_thread, startDelay);
        }

        public void ExtendThreadSpan()
        {
            ExtendThreadSpan(TimeSpan.FromHours(2));
        }

        public void ExtendThreadSpan(TimeSpan startDelay)
        {
            _parent.ExtendThreadSpan(_thread, startDelay);
        }

        public void Dispose()
        {
            _parent.EndThreadSpan(_thread);
        }
    }

    private sealed class RunningThread
    {
        private readonly Thread _thread;
        private DateTime _expiryTime;

        public RunningThread(Thread thread)
        {
            _thread = thread;
        }

        public Thread Thread => _thread;

        public DateTime ExpiryTime => _expiryTime;

        public void SetExpiryTime(DateTime time)
        {
            _expiryTime = time;
        }
    }

    protected class EndPoint
    {
        public EndPoint(IPAddress address, int port, bool ssl)
        {
            _ipEndPoint = new IPEndPoint(address, port);
            _ssl = ssl;
        }

        private readonly IPEndPoint _ipEndPoint;
        public IPEndPoint IPEndPoint => _ipEndPoint;

        private readonly bool _ssl;
        public bool Ssl => _ssl;

        public override bool Equals(object obj)
        {
            var o = obj as EndPoint;
            if (o is null)
                return false;
            return IPEndPoint.Equals(o.IPEndPoint) && Ssl == o.Ssl;
        }

        public override int GetHashCode()
        {
            // Different constants for SSL and plain keep the same address and port in separate
            // hash slots. This matches Equals, which treats SSL as part of the key.
            return IPEndPoint.GetHashCode() ^ (Ssl ? 12 : 46);
        }
    }

    /// <summary>
    /// Activity log
    /// </summary>
    protected class ListenerActivity
    {
        public long Activity;

        public void Increment()
        {
            Interlocked.Increment(ref Activity);
        }
    }

    private sealed class SocketListenerUsage
    {
        /// <summary>
        /// The socket
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// The usage count
        /// </summary>
        public long UsageCount;
        /// <summary>
        /// The create time
        /// </summary>
        public DateTime CreateTime;

        /// <summary>
        /// Gets the socket.
        /// </summary>
        public Socket Socket => _socket;

        /// <summary>
        /// Sets the socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        public void SetSocket(Socket socket)
        {
            // Every replacement, including setting null, restarts CreateTime and UsageCount. As a
            // result, Expiry always measures the current socket.
            CreateTime = DateTime.UtcNow;
            var oldSocket = _socket;
            _socket = socket;
            if (oldSocket is not null)
                oldSocket.TryShutdownAndClose();
            UsageCount = 0;
        }
    }

    /// <summary>
    /// Accepted connection handed to a worker
    /// </summary>
    private sealed class ClientContext
    {
        public Socket Socket;
        public ListenerConnect Dispatch;
        public bool Ssl;
    }
}
