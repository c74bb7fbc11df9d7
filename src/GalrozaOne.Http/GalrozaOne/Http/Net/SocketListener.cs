namespace GalrozaOne.Http.Net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sockets;
using Utility;

/// <summary>
///     Implements TCP listener (mostly used for HTTP server)
/// </summary>
/// <seealso cref="System.IDisposable" />
public class SocketListener : IDisposable, IListener
{
    private readonly bool _useThreadWatchdog;
    private readonly bool _asyncListener;
    private readonly bool _useThreadPool;
    private readonly IList<EndPoint> _endPoints = new List<EndPoint>();
    private readonly IDictionary<EndPoint, SocketTime> _endPointSockets = new Dictionary<EndPoint, SocketTime>();
    private readonly IList<Thread> _listeners = new List<Thread>();
    private readonly Dictionary<int, InactivityItem> _threadInactivity = new();
    private Thread? _inactivityThread;
    private int _abandonedSockets;
    private int _acceptingSockets;
    private int _acceptedSockets;
    private Func<long, DateTime, bool>? _expiry;
    private volatile bool _stopped;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SocketListener" /> class.
    /// </summary>
    /// <param name="port">The port.</param>
    /// <param name="useThreadWatchdog">if set to <c>true</c> [use thread watchdog].</param>
    /// <param name="ssl"></param>
    /// <param name="asyncListener">if set to <c>true</c> [async listener].</param>
    /// <param name="useThreadPool">if set to <c>true</c> [use thread pool].</param>
    public SocketListener(int? port = null, bool useThreadWatchdog = false, bool ssl = false, bool asyncListener = true, bool useThreadPool = true)
    {
        _useThreadWatchdog = useThreadWatchdog;
        _asyncListener = asyncListener;
        _useThreadPool = useThreadPool;
        // With no port, nothing is registered, and endpoints must be added through Register or
        // TryRegister before StartListen. When IPv6 is available, the IPv6 wildcard is used
        // instead of the IPv4 one.
        if (port.HasValue)
            if (IsIPv6Supported())
                Register(IPAddress.IPv6Any, port.Value, ssl);
            else
                Register(IPAddress.Any, port.Value, ssl);
    }

    /// <summary>
    ///     Asynchronous listener
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    protected void AsyncListener(ListenerConnect dispatch, EndPoint endPoint)
    {
        Socket? s = null;
        while (true)
            try
            {
                s = CreateListenerSocket(endPoint);
                while (true)
                {
                    var socket = s;
                    AsyncCallback callback = AsyncEndAccept;
                    var acceptState = new AcceptState { Socket = s, Dispatch = dispatch, Ssl = endPoint.Ssl };
                    var result = socket.BeginAccept(callback, acceptState);
                    // The loop blocks until each accept completes, so at most one BeginAccept is
                    // pending per listener socket.
                    result.AsyncWaitHandle.WaitOne();
                }
            }
            catch (ThreadInterruptedException) { break; }
            catch (ObjectDisposedException) { ReleaseListenerSocket(endPoint); }
            catch (Exception) { }
    }

    private void AsyncEndAccept(IAsyncResult state)
    {
        Socket? accepted = null;
        try
        {
            var s = (AcceptState)state.AsyncState!;
            // The wait handle is normally set by the time the callback runs. A 10-second timeout
            // counts the accept as abandoned and skips EndAccept.
            if (!state.AsyncWaitHandle.WaitOne(10000))
            {
                Interlocked.Increment(ref _abandonedSockets);
                return;
            }
            Interlocked.Increment(ref _acceptingSockets);
            accepted = s.Socket.EndAccept(state);
            Interlocked.Increment(ref _acceptedSockets);
            // The reference is dropped so the closure below does not keep the async result alive.
            state = null;
            StartThread("Sa" + s.Socket.RemoteEndPoint?.ToDisplayString(), () =>
            {
                try
                {
                    s.Dispatch(accepted, s.Ssl, Inactivity);
                }
                catch { }
                finally { EndInactivity(); }
            });
        }
        catch (ThreadInterruptedException) { throw; }
        catch (ObjectDisposedException) { }
        catch (Exception) { }
    }

    /// <summary>
    ///     Gets the active threads.
    /// </summary>
    /// <value>
    ///     The active threads.
    /// </value>
    public int ActiveThreads
    {
        get
        {
            lock (_threadInactivity)
            {
                return _threadInactivity.Count;
            }
        }
    }

    /// <summary>
    ///     Gets the abandoned sockets.
    /// </summary>
    /// <value>
    ///     The abandoned sockets.
    /// </value>
    public int AbandonedSockets => _abandonedSockets;

    /// <summary>
    ///     Gets the accepting sockets.
    /// </summary>
    /// <value>
    ///     The accepting sockets.
    /// </value>
    public int AcceptingSockets => _acceptingSockets;

    /// <summary>
    ///     Gets the accepted sockets.
    /// </summary>
    /// <value>
    ///     The accepted sockets.
    /// </value>
    public int AcceptedSockets => _acceptedSockets;

    /// <summary>
    ///     TCP End point entry
    /// </summary>
    protected class EndPoint
    {
        private readonly IPEndPoint _ipEndPoint;
        private readonly bool _ssl;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EndPoint" /> class.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="port">The port.</param>
        /// <param name="ssl">if set to <c>true</c> [SSL].</param>
        public EndPoint(IPAddress address, int port, bool ssl)
        {
            _ipEndPoint = new IPEndPoint(address, port);
            _ssl = ssl;
        }

        /// <summary>
        ///     Gets the IP end point.
        /// </summary>
        /// <value>
        ///     The IP end point.
        /// </value>
        public IPEndPoint IPEndPoint => _ipEndPoint;

        /// <summary>
        ///     Gets a value indicating whether [SSL].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [SSL]; otherwise, <c>false</c>.
        /// </value>
        public bool Ssl => _ssl;

        /// <summary>
        ///     Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><see langword="true" /> if the specified object is equal to this instance; otherwise, <see langword="false" />.</returns>
        public override bool Equals(object? obj)
        {
            if (obj is not EndPoint endPoint) return false;
            return _ipEndPoint.Equals(endPoint.IPEndPoint) && _ssl == endPoint.Ssl;
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // SSL is mixed into the hash because Equals treats the same IP endpoint with and
            // without SSL as different entries.
            return _ipEndPoint.GetHashCode() ^ (_ssl ? 12 : 46);
        }
    }

    /// <summary>
    ///     Dispose (abstract)
    /// </summary>
    public virtual void Dispose()
    {
        StopListen();
    }

    private static bool IsIPv6Supported()
    {
        return Socket.OSSupportsIPv6;
    }

    /// <summary>
    ///     Registers the specified IP address.
    /// </summary>
    /// <param name="ipAddress">The IP address.</param>
    /// <param name="port">The port.</param>
    /// <param name="ssl">if set to <c>true</c> [SSL].</param>
    public void Register(IPAddress ipAddress, int port, bool ssl)
    {
        var endPoint = new EndPoint(ipAddress, port, ssl);
        // Registering is idempotent. The same address, port and SSL flag are ignored, but the same
        // address and port with the other SSL flag still try to bind a second time.
        if (_endPoints.Contains(endPoint))
            return;
        // The socket is bound here, at registration, so a port already in use fails here.
        // TryRegister turns that failure into false.
        var socketTime = CreateListenerSocketTime(endPoint);
        lock (_endPointSockets)
            _endPointSockets[endPoint] = socketTime;
        _endPoints.Add(endPoint);
    }

    /// <summary>
    ///     Tries to register.
    /// </summary>
    /// <param name="ipAddress">The IP address.</param>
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
        catch (SocketException) { }

        return false;
    }

    /// <summary>
    ///     Starts the listen.
    /// </summary>
    /// <param name="dispatch">The dispatch method, to connect the sockets to.</param>
    public virtual void StartListen(ListenerConnect dispatch)
    {
        CreateListener(dispatch);
    }

    /// <summary>
    ///     Creates the listener.
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="threadNameSuffix">The thread name suffix.</param>
    protected void CreateListener(ListenerConnect dispatch, string threadNameSuffix = "")
    {
        _stopped = false;
        if (_useThreadWatchdog)
            _listeners.AddRange(_endPoints.Select(endPoint => SafeStartThread($"WatchListener {endPoint.IPEndPoint}{threadNameSuffix}",
                () =>
                    WatchListener(dispatch, endPoint)
                , false, 6)));
        else
            _listeners.AddRange(_endPoints.Select(endPoint => SafeStartThread($"Listener {endPoint.IPEndPoint}{threadNameSuffix}",
                () =>
                    AnyListener(dispatch, endPoint)
                , true, 6)));
    }

    /// <summary>
    /// Each attempt waits 10 seconds after a failure. With 6 attempts that is up to about a minute
    /// before giving up with InsufficientMemoryException.
    /// </summary>
    private static Thread SafeStartThread(string name, ThreadStart dispatcher, bool highest, int autoRetry)
    {
        var tried = 0;
        while (tried < autoRetry)
        {
            var thread = SafeStartThread(name, dispatcher, highest);
            if (thread != null)
                return thread;
            Thread.Sleep(TimeSpan.FromSeconds(10));
            tried++;
        }

        throw new InsufficientMemoryException();
    }

    private static Thread? SafeStartThread(string name, ThreadStart dispatcher, bool highest)
    {
        try
        {
            var thread = DoStartThread(name, dispatcher, highest);
            return thread;
        }
        catch { }
        return null;
    }

    private static Thread DoStartThread(string name, ThreadStart dispatcher, bool highest)
    {
        // Background threads do not keep the process alive once the foreground threads have ended.
        var thread = new Thread(dispatcher) { Name = name, IsBackground = true };
        if (highest)
            thread.Priority = ThreadPriority.Highest;
        thread.Start();
        return thread;
    }

    /// <summary>
    ///     Watches the listener (just launches a thread with <see cref="SocketListener.AnyListener" />).
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    private void WatchListener(ListenerConnect dispatch, EndPoint endPoint)
    {
        while (true)
        {
            // The listener is restarted every time it returns. Its loop only returns on an
            // interrupt, so a restart follows an interrupt aimed at the inner thread.
            var listener = SafeStartThread("Listener2 " + endPoint, () =>
                AnyListener(dispatch, endPoint), true, 6);
            // An interrupt aimed at this watchdog stops it and forwards the stop to the inner
            // listener.
            try { listener.Join(); }
            catch (ThreadInterruptedException)
            {
                QuitThread(listener);
                break;
            }
        }
    }

    /// <summary>
    /// The thread gets an interrupt first, then 100 ms to end, and only after that an Abort. Any
    /// failure from either step is swallowed.
    /// </summary>
    private static void QuitThread(Thread thread)
    {
        try { thread.Interrupt(); }
        catch { }

        try
        {
            if (thread.IsAlive)
            {
                const int sleepTime = 100;
                Thread.Sleep(sleepTime);
                if (thread.IsAlive)
                    thread.Abort();
            }
        }
        catch { }
    }

    /// <summary>
    ///     listens (abstract)
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    protected virtual void AnyListener(ListenerConnect dispatch, EndPoint endPoint)
    {
        if (_asyncListener)
            AsyncListener(dispatch, endPoint);
        else
            SyncListener(dispatch, endPoint);
    }

    /// <summary>
    ///     Starts the thread.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dispatcher">The dispatcher.</param>
    protected virtual void StartThread(string name, ThreadStart dispatcher)
    {
        if (_useThreadPool)
            ThreadPool.QueueUserWorkItem(_ => dispatcher());
        else
            DoStartThread(name, dispatcher, false);
    }

    /// <summary>
    ///     Starts the thread.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="arg">The argument.</param>
    protected virtual void StartThread<TArg>(string name, Action<TArg> dispatcher, TArg arg)
    {
        StartThread(name, () =>
            dispatcher(arg));
    }

    /// <summary>
    ///     Starts the thread.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="arg1">The first argument.</param>
    /// <param name="arg2">The second argument.</param>
    protected virtual void StartThread<TArg1, TArg2>(string name, Action<TArg1, TArg2> dispatcher, TArg1 arg1, TArg2 arg2)
    {
        StartThread(name, () =>
            dispatcher(arg1, arg2));
    }

    /// <summary>
    /// Dispatchers call this to report activity on their current thread. It registers the thread on
    /// first use and stamps the time used by the idle watchdog.
    /// </summary>
    private void Inactivity()
    {
        lock (_threadInactivity)
        {
            var t = Thread.CurrentThread;
            var id = t.ManagedThreadId;
            // Entries are keyed by managed thread id. An entry lasts until the dispatch on that
            // thread returns, and touching it refreshes the idle clock for whichever connection
            // it serves now.
            if (!_threadInactivity.TryGetValue(id, out var item))
                _threadInactivity[id] = item = new InactivityItem(t);

            item.Touch(DateTime.UtcNow);

            // The monitor thread starts lazily, on the first Inactivity call from any worker, and
            // only one runs at a time because the check happens under the same lock. StopListen
            // clears it, so the next call after a stop starts a fresh one.
            if (_inactivityThread == null)
                _inactivityThread = DoStartThread("SocketListener.Inactivity", () =>
                {
                    try
                    {
                        while (true)
                        {
                            Thread.Sleep(TimeSpan.FromMinutes(1));
                            try
                            {
                                var now = DateTime.UtcNow;
                                var grace = TimeSpan.FromHours(2);
                                // Workers are gathered under the lock and interrupted after it is
                                // released, so a worker woken by the interrupt can call Inactivity
                                // without waiting on this pass.
                                var retire = new List<InactivityItem>();
                                lock (_threadInactivity)
                                {
                                    // remove dead items
                                    foreach (var deadId in _threadInactivity.Where(kv => !kv.Value.Thread.IsAlive).Select(kv => kv.Key).ToArray())
                                        _threadInactivity.Remove(deadId);
                                    // find out those needing interrupting
                                    foreach (var inactive in _threadInactivity.Values)
                                    {
                                        // A worker is retired only after more than two hours since
                                        // its last Inactivity call. The check runs about once a
                                        // minute, so a worker can stay idle up to roughly two
                                        // hours and one minute before it is interrupted.
                                        if (now - inactive.Time <= grace) continue;
                                        retire.Add(inactive);
                                    }
                                }
                                foreach (var threadToRetire in retire)
                                {
                                    var inactivity = threadToRetire;
                                    var interruptCount = inactivity.Interrupt() + 1;
                                    inactivity.SetInterruptCount(interruptCount);
                                    // Up to five idle passes only interrupt the worker; from the
                                    // sixth pass on the thread is aborted instead. The count never
                                    // resets, because Touch does not clear it.
                                    if (interruptCount < 6)
                                        threadToRetire.Thread.Interrupt();
                                    else threadToRetire.Thread.Abort();
                                }
                            }
                            catch { }
                        }
                    }
                    catch (ThreadInterruptedException) { }
                }, false);
        }
    }

    private void EndInactivity()
    {
        lock (_threadInactivity)
            _threadInactivity.Remove(Thread.CurrentThread.ManagedThreadId);
    }

    private Socket CreateListenerSocket(EndPoint endPoint)
    {
        return CreateListenerSocket(endPoint, out _);
    }

    private Socket CreateListenerSocket(EndPoint endPoint, out SocketTime socketTime)
    {
        SocketTime? current;
        lock (_endPointSockets)
        {
            _endPointSockets.TryGetValue(endPoint, out current);
            // An expired socket is closed and replaced under the lock. Any listener still blocked
            // on the old socket then gets ObjectDisposedException and loops back to fetch the new
            // one.
            if (current != null && IsCreationExpired(current))
            {
                current.Release();
                current = null;
            }

            // A missing entry, whether never registered or released after a failure, gets a new
            // bound socket. The bind may throw SocketException if the address is in use.
            if (current == null)
                _endPointSockets[endPoint] = current = CreateListenerSocketTime(endPoint);
        }

        socketTime = current;
        return socketTime.Socket;
    }

    private void ReleaseListenerSocket(EndPoint endPoint)
    {
        lock (_endPointSockets)
        {
            if (!_endPointSockets.TryGetValue(endPoint, out var socketTime))
                return;
            socketTime.Release();
            _endPointSockets.Remove(endPoint);
        }
    }

    /// <summary>
    ///     Determines whether [is creation expired] [the specified socket time].
    /// </summary>
    /// <param name="socketTime">The socket time.</param>
    /// <returns></returns>
    private bool IsCreationExpired(SocketTime socketTime)
    {
        // With no Expiry set, sockets never expire by age.
        if (Expiry != null)
            if (Expiry(socketTime.SequenceNumber, socketTime.Time))
                return true;
        return false;
    }

    /// <summary>
    ///     Gets or sets the expiry.
    /// </summary>
    /// <value>
    ///     The expiry.
    /// </value>
    public Func<long, DateTime, bool>? Expiry
    {
        get => _expiry;
        set => _expiry = value;
    }

    private static SocketTime CreateListenerSocketTime(EndPoint endPoint)
    {
        var socket = SocketUtility.Create(endPoint.IPEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        socket.Bind(endPoint.IPEndPoint);
        // The listen backlog allows up to 1024 pending connections per endpoint.
        socket.Listen(1024);
        return new SocketTime(socket);
    }

    /// <summary>
    ///     Stops the listen.
    /// </summary>
    public void StopListen()
    {
        // Listener threads are stopped before their sockets are released. Otherwise a running
        // listener would see the closed socket and bind a new one.
        _stopped = true;
        _listeners.ForEach(l => QuitThread(l));
        _listeners.Clear();
        lock (_endPointSockets)
        {
            _endPointSockets.ForEach(t => t.Value.Release());
            _endPointSockets.Clear();
        }
        var inactivityThread = _inactivityThread;
        if (inactivityThread != null)
        {
            inactivityThread.Interrupt();
            _inactivityThread = null;
        }
    }

    private void ManageListenerExpiry(EndPoint endPoint, Thread listenerThread)
    {
        long lastSequenceNumber = -1;
        Socket? lastSocket = null;
        var wakeupInterval = TimeSpan.FromSeconds(60);
        while (!_stopped && listenerThread.IsAlive)
        {
            // Calling this may also replace the socket when the Expiry rule says it is too old.
            CreateListenerSocket(endPoint, out var socketTime);
            Thread.Sleep(wakeupInterval);
            // Each wake-up compares against the previous one. If the accept count and the socket
            // have both stayed the same for a full interval, the listener counts as stalled and
            // its socket is released, which makes the blocked Accept fail and the listener build a
            // new socket.
            if (socketTime.SequenceNumber != lastSequenceNumber)
                lastSequenceNumber = socketTime.SequenceNumber;
            else if (lastSocket != socketTime.Socket)
                lastSocket = socketTime.Socket;
            else
                ReleaseListenerSocket(endPoint);
        }
    }

    /// <summary>
    ///     Synchronized listener
    /// </summary>
    /// <param name="dispatch">The dispatch.</param>
    /// <param name="endPoint">The end point.</param>
    protected void SyncListener(ListenerConnect dispatch, EndPoint endPoint)
    {
        Socket? s = null, acceptedSocket = null;
        if (_useThreadWatchdog)
        {
            var myThread = Thread.CurrentThread;
            // The watchdog runs through StartThread, so with the thread pool on it holds a pool
            // thread for the listener's lifetime.
            StartThread($"Wd{endPoint.IPEndPoint.ToDisplayString()}", ManageListenerExpiry, endPoint, myThread);
        }
        while (!_stopped)
            try
            {
                s = CreateListenerSocket(endPoint, out var listenerSocketTime);
                while (true)
                {
                    // The counter is raised before each Accept, so ManageListenerExpiry sees it
                    // change only when an accept has returned since its last wake-up.
                    listenerSocketTime.SequenceNumber++;
                    acceptedSocket = s.Accept();
                    StartThread($"Ss{acceptedSocket.RemoteEndPoint?.ToDisplayString()}", args =>
                        {
                            try
                            {
                                args.Dispatch(args.Socket, args.Ssl, Inactivity);
                            }
                            catch (ThreadInterruptedException)
                            {
                                throw;
                            }
                            catch (ObjectDisposedException) { }
                            catch (Exception) { }
                            finally { EndInactivity(); }
                        }, new AcceptState { Socket = acceptedSocket, Dispatch = dispatch, Ssl = endPoint.Ssl }
                    );
                }
            }
            catch (ThreadInterruptedException) { break; }
            catch (ObjectDisposedException) { if (_stopped) break; ReleaseListenerSocket(endPoint); }
            catch (Exception) { }
    }

    private sealed class AcceptState
    {
        public Socket Socket = null!;
        public ListenerConnect Dispatch = null!;
        public bool Ssl;
    }

    private sealed class SocketTime
    {
        public readonly Socket Socket;
        /// <summary>
        /// This count is incremented by listener threads and read by the watchdog without a lock.
        /// </summary>
        public long SequenceNumber;
        /// <summary>
        /// The creation time is taken in UTC and passed to the Expiry rule.
        /// </summary>
        public readonly DateTime Time;

        public SocketTime(Socket s)
        {
            Socket = s;
            Time = DateTime.UtcNow;
        }

        public void Release()
        {
            SocketUtility.TryShutdownAndClose(Socket);
        }
    }

    private sealed class InactivityItem
    {
        private readonly Thread _thread;
        private DateTime _time;
        private int _interrupts;

        public InactivityItem(Thread t)
        {
            _thread = t;
        }

        public Thread Thread => _thread;

        public DateTime Time => _time;

        public void Touch(DateTime now)
        {
            _time = now;
        }

        public int Interrupt()
        {
            return _interrupts;
        }

        public void SetInterruptCount(int count)
        {
            _interrupts = count;
        }
    }
}
