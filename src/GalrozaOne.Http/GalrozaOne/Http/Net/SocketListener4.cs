/*
 * Accepts TCP connections on a set of registered endpoints and hands each accepted client to a
 * caller-supplied dispatch delegate on a worker. Each endpoint owns a listening socket held in a
 * SocketWorker; a watcher thread per endpoint starts a Listen thread and closes the endpoint's
 * socket when that thread stops reporting progress, and the socket is later re-created on demand.
 * A daemon thread checks once a minute for worker threads whose timeout date has passed and stops
 * them. Per-address counts of open connections can cap how many clients one remote address may
 * hold. Endpoints must be registered before StartListen, because listener threads are created only
 * for endpoints known at that moment.
 */
using GalrozaOne.Http.Thread;
using GalrozaOne.Http.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GalrozaOne.Http.Net
{
    using Thread = System.Threading.Thread;

    public class SocketListener4 : IDisposable, IListener
    {
        /// <summary>
        /// Key of the socket table: two entries match only when both the IP endpoint and the SSL
        /// flag are equal, so one port may appear once with SSL and once without.
        /// </summary>
        protected class EndPoint
        {
            private readonly IPEndPoint _ipEndPoint;
            private readonly bool _ssl;

            public EndPoint(IPAddress address, int port, bool ssl)
            {
                _ipEndPoint = new IPEndPoint(address, port);
                _ssl = ssl;
            }

            public IPEndPoint IPEndPoint => _ipEndPoint;

            public bool Ssl => _ssl;

            public override bool Equals(object obj)
            {
                if (obj is not EndPoint other)
                    return false;
                return IPEndPoint.Equals(other.IPEndPoint) && Ssl == other.Ssl;
            }

            /// <summary>
            /// Mixes a different constant into the hash for each SSL value, so that endpoints that
            /// compare equal always hash equal.
            /// </summary>
            public override int GetHashCode()
            {
                return IPEndPoint.GetHashCode() ^ (Ssl ? 12 : 46);
            }
        }

        /// <summary>
        /// Progress counter shared by a watcher thread and its Listen thread; the Listen thread
        /// bumps it through Interlocked, and the watcher compares snapshots taken five seconds
        /// apart.
        /// </summary>
        protected class ListenerActivity
        {
            public long Activity;

            public void Increment()
            {
                Interlocked.Increment(ref Activity);
            }
        }

        private enum DaemonWorker
        {
            Daemon = 0,
            Listener = 1,
            Worker = 2,
        }

        /// <summary>
        /// Registry entry for a thread started by this listener; TimeOutDate stays null until set,
        /// and a null date never compares as earlier than now, so the daemon never stops such a
        /// thread.
        /// </summary>
        private sealed class WorkingThread
        {
            public Thread Thread { get; }
            public DaemonWorker Worker { get; }
            public DateTime? TimeOutDate { get; set; }

            public WorkingThread(Thread thread, DaemonWorker worker)
            {
                Thread = thread;
                Worker = worker;
            }
        }

        /// <summary>
        /// Sets a timeout date on the thread that builds it, so it must be created and used on the
        /// thread it governs; the date is applied only if that thread is in the registry, which
        /// pool threads never are.
        /// </summary>
        private sealed class WorkingThreadTimeOut : IDisposable
        {
            private readonly SocketListener4 _listener;
            private readonly Thread _thread;

            public WorkingThreadTimeOut(SocketListener4 listener, TimeSpan span)
            {
                _listener = listener;
                _thread = Thread.CurrentThread;
                _listener.SetWorkingThreadTimeOut(_thread, span);
            }

            /// <summary>
            /// Pushes the deadline to two hours after the current time.
            /// </summary>
            public void Extend()
            {
                Extend(TimeSpan.FromHours(2));
            }

            public void Extend(TimeSpan span)
            {
                _listener.SetWorkingThreadTimeOut(_thread, span);
            }

            /// <summary>
            /// Clears the timeout date without removing the registry entry, so the daemon stops
            /// considering this thread.
            /// </summary>
            public void Dispose()
            {
                _listener.RemoveWorkingThread(_thread);
            }
        }

        /// <summary>
        /// Holds the current listening socket of one endpoint, its creation time in UTC and the
        /// count of connections accepted on it.
        /// </summary>
        private class SocketWorker
        {
            private Socket _socket;
            public long Activity;
            public DateTime SocketDate;
            public Socket Socket => _socket;

            /// <summary>
            /// Replacing the socket closes the previous one and restarts both the creation time and
            /// the accept count; Set(null) therefore closes the socket and leaves the slot empty.
            /// </summary>
            public void Set(Socket socket)
            {
                SocketDate = DateTime.UtcNow;
                var current = _socket;
                _socket = socket;
                if (current != null)
                    current.TryShutdownAndClose();
                Activity = 0;
            }
        }

        /// <summary>
        /// Poll timeout for each accept test; five of these make the watcher's check interval.
        /// </summary>
        private readonly TimeSpan _delayBetweenTwoSocketAcceptTest = TimeSpan.FromSeconds(1);
        private readonly Action<bool, string> _logger;
        /// <summary>
        /// Filled by Register and emptied by StopListen; lookups by the listener threads take no
        /// lock.
        /// </summary>
        private readonly IDictionary<EndPoint, SocketWorker> _sockets = new Dictionary<EndPoint, SocketWorker>();
        /// <summary>
        /// Serialises only socket creation in GetSocket.
        /// </summary>
        private readonly object _socketLocker = new object();
        private readonly bool _useThreadPool;
        private readonly bool _checkDeadSocketThread;
        private readonly IThreadContext _threadContext;
        /// <summary>
        /// Read by every Listen thread at the top of its loop; once false, each exits after its
        /// current poll returns.
        /// </summary>
        private bool _listen;

        /// <summary>
        /// Given the accept count and the UTC creation time of an endpoint's socket; returning true
        /// makes GetSocket close that socket and create a fresh one.
        /// </summary>
        private Func<long, DateTime, bool> _expiry;

        /// <summary>
        /// Collection of working threads
        /// </summary>
        private readonly IDictionary<int, WorkingThread> _workingThreads
            = new Dictionary<int, WorkingThread>();

        /// <summary>
        /// Collection of CIDR entries
        /// </summary>
        private readonly IDictionary<IPAddress, ISet<IPEndPoint>> _cidrEntries
            = new Dictionary<IPAddress, ISet<IPEndPoint>>();

        /// <summary>
        /// When null, connections per address are neither counted nor limited.
        /// </summary>
        private readonly int? _maximumPendingConnectionsPerSocket;

        /// <summary>
        /// Initial timeout for each dispatched connection before the dispatch callback extends it;
        /// defaults to thirty minutes.
        /// </summary>
        private readonly TimeSpan _threadSpanStartDelay;

        public SocketListener4(Action<bool, string> logger, int? port = null, bool ssl = false, bool allowIPv6 = true, bool useThreadPool = true, bool checkDeadSocketThread = true, IThreadContext threadContext = null, TimeSpan? threadSpanStartDelay = null, int? maximumPendingConnectionsPerSocket = null)
        {
            _logger = logger ?? ((a, s) => { });
            _useThreadPool = useThreadPool;
            _checkDeadSocketThread = checkDeadSocketThread;
            _threadSpanStartDelay = threadSpanStartDelay ?? TimeSpan.FromMinutes(30);
            _threadContext = threadContext;
            _maximumPendingConnectionsPerSocket = maximumPendingConnectionsPerSocket;
            // With a port, binds at once to the wildcard address, IPv6 when allowed and the OS
            // supports it, otherwise IPv4; a bind failure throws out of the constructor.
            if (port != null)
            {
                if (allowIPv6 && IsIPv6SystemSupported())
                    Register(IPAddress.IPv6Any, port.Value, ssl);
                else
                    Register(IPAddress.Any, port.Value, ssl);
            }
        }

        public Func<long, DateTime, bool> Expiry
        {
            get
            {
                return _expiry;
            }
            set
            {
                _expiry = value;
            }
        }

        /// <summary>
        /// Stops listeners and daemon first, then interrupts every thread still alive in the
        /// registry, workers included.
        /// </summary>
        public virtual void Dispose()
        {
            StopListen();
            StopWorkingThreads(null);
        }

        private static bool IsIPv6SystemSupported()
        {
            return Socket.OSSupportsIPv6;
        }

        /// <summary>
        /// Binds and starts listening immediately, so a port in use throws here; registering an
        /// endpoint already present does nothing and keeps its socket.
        /// </summary>
        public void Register(IPAddress ipAddress, int port, bool ssl)
        {
            var ep = new EndPoint(ipAddress, port, ssl);
            if (!_sockets.ContainsKey(ep))
            {
                var socketWorker = new SocketWorker();
                CreateSocket(socketWorker, ep);
                _sockets[ep] = socketWorker;
            }
        }

        /// <summary>
        /// Reports bind failures as false; only SocketException is caught, other exceptions still
        /// propagate.
        /// </summary>
        public bool TryRegister(IPAddress ipAddress, int port, bool ssl)
        {
            try
            {
                Register(ipAddress, port, ssl);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the inactivity daemon only when no daemon thread is alive, so calling this again
        /// does not add a second one.
        /// </summary>
        public virtual void StartListen(ListenerConnect dispatch)
        {
            _listen = true;
            if (!StopCurrentWorkingThreadAndGetThem(DaemonWorker.Daemon, false).Any())
                StartWorker("Socket.Inactivity", context =>
                    {
                        try
                        {
                            while (true)
                            {
                                // Checks once a minute; an interrupt during the sleep ends the
                                // daemon through the outer catch.
                                Thread.Sleep(TimeSpan.FromMinutes(1));
                                try
                                {
                                    var now = DateTime.UtcNow;
                                    // Also purges dead entries; threads whose timeout date is null
                                    // are skipped because the lifted comparison yields false.
                                    foreach (var workingThread in StopCurrentWorkingThreadAndGetThem(DaemonWorker.Worker, true).Where(th => th.TimeOutDate < now)
                                        .ToArray())
                                        TryStopWorkingThread(workingThread.Thread);
                                }
                                catch
                                {
                                    // I don't trust anybody
                                }
                            }
                        }
                        catch (ThreadInterruptedException)
                        {
                            // thread was killed, so normal
                        }
                    }, true, _threadContext, DaemonWorker.Daemon);
            // Create threads (1 per listener)
            CreateListeners(dispatch, _threadContext);
        }

        /// <summary>
        /// Creates the listeners (one per endpoing).
        /// </summary>
        /// <param name="dispatch">The dispatch.</param>
        protected void CreateListeners(ListenerConnect dispatch, IThreadContext threadContext, string threadNameSuffix = "")
        {
            // Creates one watcher per endpoint known now; the watcher in turn starts the Listen
            // thread.
            foreach (var endPoint in _sockets.Keys)
                StartWorker($"Watch{endPoint.IPEndPoint.ToDisplayString()}{threadNameSuffix}", c => ListenerWatcher(dispatch, endPoint, threadNameSuffix, c), true, threadContext, DaemonWorker.Listener);
        }

        private WorkingThread StartWorker(string name, Action<IThreadContext> dispatcher, bool startHigh, IThreadContext threadContext, DaemonWorker worker)
        {
            // Dedicated thread with a 256 KB stack; when a context is given it is applied on the
            // new thread before the dispatcher runs.
            var thread = new Thread(() => dispatcher(threadContext == null ? null : threadContext.ApplyToCurrent()), 256 * 1024)
            {
                Name = name,
                IsBackground = true,
            };
            if (startHigh)
                thread.Priority = ThreadPriority.Highest;

            thread.Start();
            var workingThread = new WorkingThread(thread, worker);
            // Registered after Start, keyed by managed thread id, which later lookups for the
            // current thread rely on.
            lock (_workingThreads)
                _workingThreads[workingThread.Thread.ManagedThreadId] = workingThread;
            return workingThread;
        }

        /// <summary>
        /// A null kind interrupts every alive registered thread; interrupting only signals, and a
        /// thread that never blocks keeps running.
        /// </summary>
        private void StopWorkingThreads(DaemonWorker? daemonWorker)
        {
            var threads = StopCurrentWorkingThreadAndGetThem(daemonWorker, false);
            threads.ForEach(th => th.Thread.Interrupt());
        }

        /// <summary>
        /// Returns the alive working threads, optionally removing the dead ones.
        /// </summary>
        /// <param name="daemonWorker">If set, only give back threads of the specified kind</param>
        /// <param name="purgeDead">If set, dead threads are removed from the collection</param>
        private IEnumerable<WorkingThread> StopCurrentWorkingThreadAndGetThem(DaemonWorker? daemonWorker, bool purgeDead)
        {
            // Returns a snapshot list, so callers can interrupt threads without holding the
            // registry lock; despite the name nothing is stopped here.
            var workingThreads = new List<WorkingThread>();
            lock (_workingThreads)
                foreach (var thread in _workingThreads.ToArray())
                {
                    var t = thread.Value;
                    // Dead threads are removed only when purgeDead is set; otherwise they are just
                    // left out of the result.
                    if (purgeDead && !t.Thread.IsAlive)
                    {
                        _workingThreads.Remove(thread.Key);
                    }
                    else if (t.Thread.IsAlive)
                    {
                        if (daemonWorker == null || t.Worker == daemonWorker)
                            workingThreads.Add(t);
                    }
                }
            return workingThreads;
        }

        /// <summary>
        /// Escalates in three stages: an immediate interrupt, then an interrupt after 100 ms, then
        /// ThreadUtility.Abort after another 100 ms, stopping at the first stage after which the
        /// thread is dead.
        /// </summary>
        private static void TryStopWorkingThread(Thread currentWorkingThread)
        {
            // send signal
            if (TryTryWaitLoop(currentWorkingThread, t => t.Interrupt(), TimeSpan.Zero, 1))
                return;
            // send signal
            if (TryTryWaitLoop(currentWorkingThread, t => t.Interrupt(), TimeSpan.FromMilliseconds(100), 10))
                return;
            // final stance: try abort
            if (TryTryWaitLoop(currentWorkingThread, t => ThreadUtility.Abort(t), TimeSpan.FromMilliseconds(100), 1))
                return;
        }

        /// <summary>
        /// Returns true when the thread is dead before or right after the action; a further try
        /// happens only when the action or the sleep throws, so with tries 10 and no exceptions the
        /// action runs once.
        /// </summary>
        private static bool TryTryWaitLoop(Thread currentWorkingThread, Action<Thread> action, TimeSpan spanBefore, int tries)
        {
            for (var i = 0; i < tries; i++)
            {
                try
                {
                    if (currentWorkingThread.IsAlive)
                    {
                        Thread.Sleep(spanBefore);
                        action(currentWorkingThread);
                        return !currentWorkingThread.IsAlive;
                    }
                    return true;
                }
                catch
                {
                    // because I don't trust .NET's exception at all
                }
            }
            return false;
        }


        /// <summary>
        /// Starts the working thread, or put it in a pool (for pre-started threads)
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        protected virtual void StartWorker(string name, Action<IThreadContext> dispatcher, IThreadContext threadContext)
        {
            // Pool items run without a registry entry, so timeouts and Dispose never reach them;
            // dedicated threads are registered as Worker kind at normal priority.
            if (_useThreadPool)
                ThreadPool.QueueUserWorkItem(o => dispatcher(threadContext == null ? null : threadContext.ApplyToCurrent()));
            else
                StartWorker(name, dispatcher, false, threadContext, DaemonWorker.Worker);
        }

        /// <summary>
        /// Wraps the dispatcher so that any exception it throws, including an interrupt, ends the
        /// work item silently.
        /// </summary>
        protected virtual void StartWorker<TArg>(string name, Action<TArg, IThreadContext> dispatcher, TArg arg, IThreadContext threadContext)
        {
            StartWorker(name, c =>
            {
                try
                {
                    dispatcher(arg, c);
                }
                // dull but necessary; I don't trust framework weird exceptions
                catch
                {
                }
            }, threadContext);
        }

        /// <summary>
        /// Same minute-by-minute timeout sweep as the daemon loop started in StartListen, run until
        /// the thread is interrupted.
        /// </summary>
        private void CheckDeadSocket(IThreadContext threadContext)
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                    try
                    {
                        var now = DateTime.UtcNow;
                        foreach (var workingThread in StopCurrentWorkingThreadAndGetThem(DaemonWorker.Worker, true).Where(th => th.TimeOutDate < now).ToArray())
                            TryStopWorkingThread(workingThread.Thread);
                    }
                    catch
                    {
                        // I don't trust anybody
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // thread was killed, so normal
            }
        }

        private Socket GetSocket(EndPoint endPoint, out SocketWorker socketWorker)
        {
            // Throws when the endpoint has been removed from the table, for example after
            // StopListen cleared it.
            socketWorker = _sockets[endPoint];
            if (ShouldExpire(socketWorker))
                socketWorker.Set(null);
            // Checked once outside and once inside the lock, so two threads finding an empty slot
            // create only one socket.
            if (socketWorker.Socket == null)
                lock (_socketLocker)
                    if (socketWorker.Socket == null)
                        CreateSocket(socketWorker, endPoint);
            return socketWorker.Socket;
        }

        /// <summary>
        /// Used by the watcher and by Listen after a disposed socket; an empty slot is left as it
        /// is, and the next GetSocket creates a new socket.
        /// </summary>
        private void GetSocketBackandClose(EndPoint endPoint)
        {
            if (!_sockets.TryGetValue(endPoint, out var socketWorker))
                return;
            var socket = socketWorker.Socket;
            if (socket != null)
            {
                socket.TryShutdownAndClose();
                socketWorker.Set(null);
            }
        }

        /// <summary>
        /// Returns false when no Expiry delegate is set, so sockets then live until closed for
        /// another reason.
        /// </summary>
        private bool ShouldExpire(SocketWorker socketWorker)
        {
            if (Expiry != null && Expiry(socketWorker.Activity, socketWorker.SocketDate))
                return true;
            return false;
        }

        /// <summary>
        /// Binding happens here, so any caller may see a SocketException; the backlog asked for is
        /// 65536 pending connections.
        /// </summary>
        private void CreateSocket(SocketWorker socketWorker, EndPoint endPoint)
        {
            _logger.Invoke(false, $"creating listener for endpoint {endPoint.IPEndPoint.ToDisplayString()} (current thread is {Thread.CurrentThread.ManagedThreadId})");

            var socket = SocketUtility.Create(endPoint.IPEndPoint, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(endPoint.IPEndPoint);
            socket.Listen(64 * 1024);
            socketWorker.Set(socket);
        }

        /// <summary>
        /// Stops listening for connections<para/>
        /// It stops listener and inactivity threads too !
        /// </summary>
        public void StopListen()
        {
            // Cleared first so Listen loops leave at their next check even if an interrupt is
            // missed.
            _listen = false;
            // kill listeners
            StopWorkingThreads(DaemonWorker.Listener);
            // close sockets
            _sockets.ForEach(p => p.Value.Set(null));
            // After clearing, StartListen finds no endpoints, so endpoints must be registered
            // again before listening restarts.
            _sockets.Clear();
            // kill the inactivity checker
            StopWorkingThreads(DaemonWorker.Daemon);
        }

        private bool ShouldListen()
        {
            return _listen;
        }

        protected void ListenerWatcher(ListenerConnect dispatch, EndPoint endPoint, string threadNameSuffix, IThreadContext threadContext)
        {
            WorkingThread listeningThread = null;
            // 5 × 1 s = 5 s between progress checks.
            var listenerWatchSpan = TimeSpan.FromTicks(_delayBetweenTwoSocketAcceptTest.Ticks * 5);
            try
            {
                var listenerActivity = new ListenerActivity();
                while (true)
                {
                    // Started only once per watcher; after an invalidation the same Listen thread
                    // keeps running and picks up a new socket itself.
                    if (listeningThread == null)
                        listeningThread = StartWorker("Listen" + endPoint.IPEndPoint.ToDisplayString() + threadNameSuffix,
                                                        _ => Listen(dispatch, endPoint, listenerActivity, _),
                                                        true, threadContext, DaemonWorker.Listener);
                    var lastActivity = listenerActivity.Activity;
                    while (true)
                    {
                        Thread.Sleep(listenerWatchSpan);
                        var newActivity = listenerActivity.Activity;
                        // An idle Listen loop still bumps the counter about once a second on poll
                        // timeout, so an unchanged value over five seconds means it is stuck;
                        // closing the socket makes its blocked call fail so it recovers.
                        if (_checkDeadSocketThread && newActivity == lastActivity)
                        {
                            var now = DateTime.UtcNow;
                            GetSocketBackandClose(endPoint);
                            var spanInvalidation = DateTime.UtcNow - now;
                            _logger.Invoke(true, $"endpoint {endPoint.IPEndPoint.ToDisplayString()} invalidated after problem found in {spanInvalidation}");
                            break;
                        }
                        lastActivity = newActivity;
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // The watcher's interrupt also takes down its Listen thread, escalating as far as
                // abort.
                if (listeningThread != null)
                    TryStopWorkingThread(listeningThread.Thread);
            }
        }

        protected void Listen(ListenerConnect dispatch, EndPoint endPoint, ListenerActivity listenerActivity, IThreadContext threadContext)
        {
            Socket socket = null;
            SocketWorker socketWorker = null;
            while (true)
            {
                Socket client = null;
                try
                {
                    // Checked before each poll, so shutdown takes at most about one poll interval
                    // after an iteration starts.
                    if (!ShouldListen())
                        break;
                    if (socket == null)
                        socket = GetSocket(endPoint, out socketWorker);
                    // Poll takes microseconds: (int)1000 ms × 1000 = 1,000,000 µs, one second per
                    // test.
                    if (socket.Poll((int)_delayBetweenTwoSocketAcceptTest.TotalMilliseconds * 1000, SelectMode.SelectRead))
                    {
                        // Counts accepts for the Expiry delegate; plain increment, read by other
                        // threads without a lock.
                        socketWorker.Activity++;
                        _logger.Invoke(false, "incoming connection…");
                        client = socket.Accept();
                        _logger.Invoke(false, "…from " + client.RemoteEndPoint.ToDisplayString());
                        listenerActivity.Increment();
                        // The client socket belongs to the worker once started; a refused client
                        // is shut down and closed here.
                        if (ShouldAccept(client))
                            StartWorker(GetConnectionString(client.RemoteEndPoint), (c, t) => DoWork(c, t), new WorkingParam { Client = client, Dispatch = dispatch, Ssl = endPoint.Ssl }, threadContext);
                        else
                        {
                            _logger.Invoke(true, $"Dropping incoming connection from {client.RemoteEndPoint}");
                            client.TryShutdownAndClose();
                        }
                    }
                    else
                    {
                        // Dropping the local reference makes the next iteration go through
                        // GetSocket, where expiry is checked and a closed socket is replaced.
                        socket = null;
                        listenerActivity.Increment();
                    }
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // A disposed listening socket, usually closed by the watcher or by expiry, is
                    // cleared from its slot so GetSocket builds a new one.
                    try
                    {
                        GetSocketBackandClose(endPoint);
                    }
                    // dull but necessary; I don't trust framework weird exceptions
                    catch
                    {
                    }
                    client?.TryShutdownAndClose();
                    socket = null;
                }
                // bypass everybody problem
                catch (Exception)
                {
                    // Any other failure closes the half-accepted client and retries from GetSocket
                    // on the next loop.
                    client?.TryShutdownAndClose();
                    socket = null;
                }
            }
        }

        private bool ShouldAccept(Socket client)
        {
            IPEndPoint ip;
            // Non-IP remote endpoints, such as Unix sockets, are never limited.
            if (_maximumPendingConnectionsPerSocket == null)
                return true;
            if (!((client.RemoteEndPoint as IPEndPoint) is { } ipep))
                // yes, @unix, an incoming connection could also be unix endpoint...
                return true;
            ip = ipep;
            lock (_cidrEntries)
            {
                // Accepts while fewer than the limit of distinct remote endpoints of this address
                // are tracked; with a limit of 2 and two tracked ports, a third connection is
                // refused.
                return !_cidrEntries.TryGetValue(ip.Address, out var ips) || ips.Count < _maximumPendingConnectionsPerSocket.Value;
            }
        }

        private void AddCidrEntry(Socket client)
        {
            IPEndPoint ip;
            if (_maximumPendingConnectionsPerSocket == null)
                return;
            if (!((client.RemoteEndPoint as IPEndPoint) is { } ipep))
                return;
            ip = ipep;
            lock (_cidrEntries)
            {
                // Entries are added by the worker, not at accept time, and keyed by address and
                // port together.
                if (!_cidrEntries.TryGetValue(ip.Address, out var ips))
                    _cidrEntries[ip.Address] = ips = new HashSet<IPEndPoint>();
                ips.Add(ip);
            }
        }

        private void RemoveCidrEntry(Socket client)
        {
            IPEndPoint ip;
            if (_maximumPendingConnectionsPerSocket == null)
                return;
            if (!((client.RemoteEndPoint as IPEndPoint) is { } ipep))
                return;
            ip = ipep;
            lock (_cidrEntries)
            {
                if (!_cidrEntries.TryGetValue(ip.Address, out var ips))
                    return;
                // Removing an absent endpoint is harmless, so the callback and the finally block
                // may both call this; an emptied set is dropped.
                ips.Remove(ip);
                if (ips.Count == 0)
                    _cidrEntries.Remove(ip.Address);
            }
        }

        private static string GetConnectionString(System.Net.EndPoint remoteEndPoint)
        {
            // For an IPv6 connection, don't use IPv6, we don't need that (except in the future, but we will see, to be
            // kept consistent with IPv4)
            if (remoteEndPoint is IPEndPoint ipep)
            {
                // Falls back to the original endpoint when no IPv4 form is returned.
                var ipv4 = ipep.AsIPv4EndPoint() ?? ipep;
                var ipAddress = ipv4.Address.GetAddressBytes();
                var baseN = Convert.ToBase64String(ipAddress).TrimEnd('=');
                return $"A.{baseN}:{ipv4.Port:x4}";
            }
            return "A." + remoteEndPoint;
        }

        private sealed class WorkingParam
        {
            public Socket Client;
            public ListenerConnect Dispatch;
            public bool Ssl;
        }

        /// <summary>
        /// This is the part that is started in a worker
        /// </summary>
        /// <param name="wp">The client, dispatch and SSL flag.</param>
        /// <param name="threadContext">The thread context.</param>
        private void DoWork(WorkingParam wp, IThreadContext threadContext)
        {
            try
            {
                // Counted here and uncounted in the finally block or earlier through the dispatch
                // callback.
                AddCidrEntry(wp.Client);
                _logger.Invoke(false, "new thread for " + wp.Client.RemoteEndPoint.ToDisplayString());
                // Applies only when this runs on a registered dedicated thread; on a pool thread
                // no timeout is set.
                var timeOut = AddWorkingThread(_threadSpanStartDelay);
                try
                {
                    _logger.Invoke(false, "dispatching " + wp.Client.RemoteEndPoint.ToDisplayString());
                    // The callback lets the dispatched code extend its deadline to two hours and
                    // stop counting toward its address's limit while it keeps running.
                    wp.Dispatch(wp.Client, wp.Ssl, () =>
                        {
                            timeOut.Extend();
                            RemoveCidrEntry(wp.Client);
                        });
                }
                finally
                {
                    // Clears the timeout once dispatch returns, so the daemon does not interrupt a
                    // thread that has gone back to other work.
                    timeOut?.Dispose();
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (ObjectDisposedException)
            {
                _logger.Invoke(true, "Socket " + wp.Client.RemoteEndPoint.ToDisplayString() + " already closed");
            }
            catch (Exception e)
            {
                _logger.Invoke(true, $"Unknown error on {wp.Client.RemoteEndPoint.ToDisplayString()}: {e}");
            }
            finally
            {
                // Runs on every exit path, including a rethrown interrupt.
                RemoveCidrEntry(wp.Client);
            }
        }


        private WorkingThreadTimeOut AddWorkingThread(TimeSpan span)
        {
            return new WorkingThreadTimeOut(this, span);
        }

        /// <summary>
        /// Replaces any earlier date with now plus the span; unknown threads are ignored.
        /// </summary>
        private void SetWorkingThreadTimeOut(Thread thread, TimeSpan span)
        {
            lock (_workingThreads)
                if (_workingThreads.TryGetValue(thread.ManagedThreadId, out var workingThread))
                    workingThread.TimeOutDate = DateTime.UtcNow + span;
        }

        /// <summary>
        /// Leaves the entry in place; dead entries are purged later by the daemon sweep.
        /// </summary>
        private void RemoveWorkingThread(Thread thread)
        {
            lock (_workingThreads)
                if (_workingThreads.TryGetValue(thread.ManagedThreadId, out var workingThread))
                    workingThread.TimeOutDate = null;
        }

    }
}
