using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalrozaOne.Http.Thread;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http.Net
{
    using Thread = System.Threading.Thread;

    /// <summary>
    /// Generic socket listener: takes connections and dispatches to the listener function
    /// </summary>
	public abstract class SocketListener5<Listener> : IDisposable
	{
		private readonly Queue<(Socket Socket, IPEndPoint RemoteEndPoint)> _delayedSockets = new Queue<(Socket Socket, IPEndPoint RemoteEndPoint)>();
		/// <summary>
		/// End point to pending connections
		/// </summary>
		protected readonly IDictionary<IPAddress, IDictionary<IPEndPoint, DateTime>> _pendingEndPoints = new Dictionary<IPAddress, IDictionary<IPEndPoint, DateTime>>();
		/// <summary>
		/// Interval in which DateTime is checked
		/// </summary>
		protected readonly TimeSpan _pollInterval = TimeSpan.FromSeconds(5.0);
		private readonly object _pullSocketSync = new object();
		/// <summary>
		/// All IP - port - ssl socket uses
		/// </summary>
		protected readonly IDictionary<EndPoint, SocketUse> _socketUses = new Dictionary<EndPoint, SocketUse>();
		/// <summary>
		/// List of all threads
		/// </summary>
		private readonly IDictionary<int, OwnedThread> _threads = new Dictionary<int, OwnedThread>();
		/// <summary>
		/// When false, stops listener
		/// </summary>
		private bool _listen;
		/// <summary>
		/// Thread context of the listener
		/// </summary>
		private IThreadContext _threadContext;
		private Func<long, DateTime, bool> _expiry;

		/// <summary>
		/// When true, an end point without activity during a poll interval gets its socket invalidated
		/// </summary>
		protected bool CheckDeadSocketThread;

		/// <summary>
		/// All threads are started with this value.
		/// External handlers can apply this context to their current thread.
		/// </summary>
		protected IThreadContext ThreadContext
        {
			get => _threadContext;
			set => _threadContext = value;
		}

        /// <summary>
        /// Socket expiry: how long we accept connections in a socket and what is the maximum time
        /// </summary>
        /// <value>The expiry function</value>
        public Func<long, DateTime, bool> Expiry
        {
            get => _expiry;
            set => _expiry = value;
        }

        /// <summary>
        /// Gets a copy of the list of pending end points
        /// </summary>
        public IEnumerable<IPEndPoint> PendingEndPoints
            => GetPendingEndPoints();

        private IEnumerable<IPEndPoint> GetPendingEndPoints()
        {
            lock (_pendingEndPoints)
            {
                var now = DateTime.UtcNow;
                // Only entries that have not yet expired are returned, and ToArray copies them
                // while the lock is held, so callers can enumerate the result after the lock is
                // released.
                return _pendingEndPoints.SelectMany(kv => kv.Value.Where(ie => ie.Value > now)
                    .Select(ie => ie.Key)).ToArray();
            }
        }

        /// <summary>
        /// Stops listening and interrupts all threads
        /// </summary>
        public virtual void Dispose()
        {
            StopListen();
            // Passing null interrupts threads of every kind, workers included, which StopListen
            // alone leaves running.
            InterruptThreads(null);
        }

        /// <summary>
        /// Actually maximum simultaneous connections
        /// </summary>
        protected Func<IPAddress, int?> GetMaximumPendingConnectionsPerSocket;

        /// <summary>
        /// The logger that is used for socket
        /// </summary>
        protected HttpLogger Logger;

        /// <summary>
        /// Thread-Span time: instead of listening on the socket, then starting a thread, we start a thread
        /// </summary>
        protected TimeSpan ThreadSpanStartDelay = new TimeSpan(0);

        /// <summary>
        /// Indicates if use threads or thread pool
        /// </summary>
        protected bool UseThreadPool = false;

        /// <summary>
        /// Tries to add a socket use (aka IP/port/ssl), returns false on failure
        /// </summary>
        public abstract bool TryRegister(IPAddress ipAddress, int port, bool ssl);

        /// <summary>
        /// Adds a socket use (aka IP/port/ssl and optionally IpTables rule)
        /// </summary>
        public abstract void Register(IPAddress ipAddress, int port, bool ssl);

        /// <summary>
        /// Runs a listener. This function should not return.
        /// </summary>
        /// <param name="threadNameSuffix">Name of the end point.</param>
        protected abstract void ListenerWatcher(Listener dispatch, EndPoint endPoint, string threadNameSuffix);

        /// <summary>
        /// Tries to add a socket use (aka IP/port/ssl), returns false on failure
        /// </summary>
        protected bool TryRegister(IPAddress ipAddress, int port, bool ssl, SocketType socketType, ProtocolType protocolType)
        {
            try
            {
                Register(ipAddress, port, ssl, socketType, protocolType);
                return true;
            }
            catch (SocketException)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds a socket use (aka IP/port/ssl and optionally IpTables rule)
        /// </summary>
        protected void Register(IPAddress ipAddress, int port, bool ssl, SocketType socketType, ProtocolType protocolType)
        {
            var ipEndPoint = new EndPoint(ipAddress, port, ssl);
            // Registering the same address, port and ssl flag a second time does nothing. An end
            // point that differs only in ssl is a separate key, and binding it again would then
            // normally fail.
            if (_socketUses.ContainsKey(ipEndPoint))
                return;
            var socketUse = new SocketUse();
            // The socket is bound before the use is added to the map, so a failed bind leaves
            // nothing registered, and the non-abstract TryRegister turns that SocketException into
            // false.
            CreateListenerSocket(socketUse, ipEndPoint, socketType, protocolType);
            _socketUses[ipEndPoint] = socketUse;
        }

        /// <summary>
        /// Stops listening: standard listener loop will stop on next iteration
        /// and worker threads may stay some time - until they have to die
        /// </summary>
        public void StopListen()
        {
            // Listener threads are interrupted before the sockets are closed, and the watcher
            // thread last, so no listener tries to recreate a socket for a use that is being
            // cleared. Worker threads are not interrupted here; they keep running until they
            // finish or expire.
            _listen = false;
            InterruptThreads(ThreadKind.Listener);
            // Assigning null to each Socket closes it through the SocketUse setter before the map
            // is cleared.
            _socketUses.ForEachItem(kv => kv.Value.Socket = null);
            _socketUses.Clear();
            InterruptThreads(ThreadKind.Inactivity);
        }

        /// <summary>
        /// Determines whether this machine has IPv6 interfaces
        /// </summary>
        protected static bool HasIPv6() => Socket.OSSupportsIPv6;

        /// <summary>
        /// Starts a listening thread
        /// Don't forget to set listening to true
        /// </summary>
        protected OwnedThread StartThread(string name, Action<IThreadContext> action, bool highPriority, ThreadKind kind)
        {
            var threadStarter = new {Action = action, Owner = this};
            // Each thread gets a 512 KB stack and runs as a background thread, so it does not keep
            // the process alive.
            var thread = new System.Threading.Thread(delegate ()
            {
                threadStarter.Action(threadStarter.Owner.ThreadContext?.ApplyToCurrent());
            }, 1024 * 512)
            {
                Name = name,
                IsBackground = true,
            };
            if (highPriority)
                thread.Priority = System.Threading.ThreadPriority.Highest;
            thread.Start();
            var ownedThread = new OwnedThread(thread, kind);
            // The thread is recorded only after it has started, so GetThreads never sees a thread
            // that has not yet started.
            lock (_threads)
                _threads[ownedThread.Thread.ManagedThreadId] = ownedThread;
            return ownedThread;
        }

        /// <summary>
        /// Kills all threads of a specific kind
        /// </summary>
        /// <param name="kind">The kind.</param>
        private void InterruptThreads(ThreadKind? kind)
        {
            GetThreads(kind).ForEachItem(_ => _.Thread.Interrupt());
        }

        /// <summary>
        /// Gets threads. If "cleanup" is true, then dead threads are removed from the thread list.
        /// </summary>
        /// <param name="kind">The kind.</param>
        /// <param name="cleanup">if set to <c>true</c> [cleanup].</param>
        /// <returns></returns>
        protected IEnumerable<OwnedThread> GetThreads(ThreadKind? kind, bool cleanup = false)
        {
            var threads = new List<OwnedThread>();
            lock (_threads)
            {
                // The map is copied with ToArray because entries may be removed while it is being
                // walked.
                foreach (var threadKeyValue in _threads.ToArray())
                {
                    var thread = threadKeyValue.Value;
                    // With cleanup set, dead threads are removed and never returned; without it
                    // they stay in the map but are skipped, so the result always holds live
                    // threads only.
                    if (cleanup && !thread.Thread.IsAlive)
                        _threads.Remove(threadKeyValue.Key);
                    else if (thread.Thread.IsAlive)
                    {
                        if (kind == null || thread.Kind == kind.Value)
                            threads.Add(thread);
                    }
                }
            }
            return threads;
        }

        /// <summary>
        /// Ends the specified thread, with various methods
        /// </summary>
        protected static void End(Thread thread)
        {
            // The first attempt interrupts the thread at once. If it is still alive, ten more
            // attempts follow, each waiting 100 ms first, so the thread is given up on after about
            // one second and is left running.
            if (TryEndThread(thread, t => t.Interrupt(), TimeSpan.Zero, 1))
                return;

            if (TryEndThread(thread, t => t.Interrupt(), TimeSpan.FromMilliseconds(100.0), 10))
                return;
        }

        /// <summary>
        /// Try to end thread using provided action
        /// </summary>
        private static bool TryEndThread(Thread thread, Action<Thread> kill, TimeSpan timeout, int count)
        {
            for (var retry = 0; retry < count; retry++)
            {
                try
                {
                    if (!thread.IsAlive)
                        return true;

                    Thread.Sleep(timeout);
                    kill(thread);
                    if (!thread.IsAlive)
                        return true;
                }
                catch
                {
                    // An exception thrown while checking or interrupting the thread counts as a
                    // failed attempt and moves on to the next retry instead of reaching the
                    // caller.
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// Worker context
        /// </summary>
        private class ArgumentWorker<T1>
        {
            /// <summary>
            /// The dispatch
            /// </summary>
            public Action<T1, IThreadContext> Dispatcher;
            /// <summary>
            /// The accept parameters
            /// </summary>
            public T1 Argument;
        }

        /// <summary>
        /// Starts the worker thread. If UseThreadPool is true then thread pool, otherwise, a thread.
        /// </summary>
        private void StartWorkerThread(string name, Action<IThreadContext> dispatcher)
        {
            // Pool work items are never recorded in the thread map, so they are neither
            // interrupted nor ended on expiry.
            if (UseThreadPool)
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object? acceptParameters)
                {
                    dispatcher(ThreadContext?.ApplyToCurrent());
                });
            else StartThread(name, dispatcher, false, ThreadKind.Worker);
        }

        /// <summary>
        /// Starts a real worker thread (or use thread pool)
        /// </summary>
        protected virtual void StartWorker<TArg>(string name, Action<TArg, IThreadContext> dispatcher, TArg arg)
        {
            var context = new ArgumentWorker<TArg> { Dispatcher = dispatcher, Argument = arg };
            StartWorkerThread(name, tc =>
            {
                try
                {
                    // Exceptions from the dispatcher are swallowed so that a failing connection
                    // cannot end a dedicated thread or the process.
                    context.Dispatcher(context.Argument, tc);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Loops and kills expired threads
        /// </summary>
        /// <param name="tc">The tc.</param>
        /// <returns></returns>
        private void WorkersWatcher(IThreadContext tc)
        {
            try
            {
                while (true)
                {
                    // Expired workers are checked once a minute, so a worker can run up to about a
                    // minute past its expiry before it is interrupted.
                    TimeSpan pollInterval = TimeSpan.FromMinutes(1.0);
                    Thread.Sleep(pollInterval);
                    // Errors on a single pass are swallowed so that the loop keeps running; only
                    // an interrupt, which StopListen and Dispose send to Inactivity threads, ends
                    // this thread.
                    try
                    {
                        var expiredThreadFilter = new
                        {
                            Threshold = DateTime.UtcNow
                        };
                        // Passing cleanup as true also drops dead threads from the map on each
                        // pass. Only worker threads that have an expiry set, and whose expiry is
                        // already in the past, are ended; a worker whose expiry is null is never
                        // killed.
                        var expiredThreads = GetThreads(ThreadKind.Worker, true).Where(t => t.Expiry.HasValue && t.Expiry.Value < expiredThreadFilter.Threshold).ToArray();
                        for (var i = 0; i < expiredThreads.Length; i++)
                            End(expiredThreads[i].Thread);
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
		/// Gets the socket to listen for requests
		/// </summary>
		protected Socket GetEndPointSocket(EndPoint endPoint, out SocketUse socketUse, SocketType socketType, ProtocolType protocolType)
        {
			socketUse = _socketUses[endPoint];
			// has to be changed?
			if (MustRegenerate(socketUse))
				socketUse.Socket = null;

			// for when it has been invalidated just above
			if (socketUse.Socket != null)
				return socketUse.Socket;
			lock (_pullSocketSync)
			{
				// already changed?
				if (socketUse.Socket == null)
				    CreateListenerSocket(socketUse, endPoint, socketType, protocolType);
			}

			return socketUse.Socket;
		}

        /// <summary>
        /// Invalidates socket. If such an endpoint does not exist, or it has not yet been used,
        /// nothing will happen.
        /// </summary>
		protected void InvalidateEndPointSocket(EndPoint endPoint)
		{
			if (!_socketUses.TryGetValue(endPoint, out var socketUse))
				return;
			var socket = socketUse.Socket;
			if (socket == null)
				return;
			socket.TryShutdownAndClose();
			socketUse.Socket = null;
		}

		/// <summary>
		/// Determines if this socket has to be regenerated (because of expiry for instance)
		/// </summary>
		private bool MustRegenerate(SocketUse socketUse)
		{
			if (Expiry != null && Expiry(socketUse.Accepts, socketUse.Creation))
				return true;
			return false;
		}

        /// <summary>
        /// Creates a listener socket
        /// </summary>
        private void CreateListenerSocket(SocketUse socketUse, EndPoint endPoint, SocketType socketType, ProtocolType protocolType)
		{
            // keep log for listener socket creation
			Logger.Invoke(HttpLogLevel.Debug, $"creating listener for endpoint {endPoint.IPEndPoint.ToDisplayString()} (current thread is {System.Threading.Thread.CurrentThread.ManagedThreadId})");
            var socket = SocketUtility.Create(endPoint.IPEndPoint, socketType, protocolType);
            socket.Bind(endPoint.IPEndPoint);
			if (socketType == SocketType.Stream)
				socket.Listen(65536);
            socketUse.Socket = socket;
        }

		/// <summary>
		/// Determines whether this instance is stopped.
		/// Reading is done to avoid concurrency issues.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance is stopped; otherwise, <c>false</c>.
		/// </returns>
		protected bool IsStopped()
            => !_listen;

        /// <summary>
        /// Loops and checks whether there is some activity.
        /// Returns once the end point socket has been invalidated.
        /// </summary>
        protected void ListenerWatcherCheckActivity(EndPoint endPoint, ListenerActivity listenerActivity, TimeSpan pollInterval)
		{
			// local copy for future comparison
			long previousAccepts = listenerActivity.Activity;
			while (true)
			{
				Thread.Sleep(pollInterval);

				var accepts = listenerActivity.Activity;
				// When dead-socket checking is off, this loop only keeps sleeping and never
				// invalidates. When it is on, the socket is invalidated only if the counter stayed
				// the same for a whole interval. For example, with a 5 second interval and
				// Activity still at 42 after 5 seconds, the end point is invalidated.
				if (!CheckDeadSocketThread || (accepts != previousAccepts))
				{
					previousAccepts = accepts;
					continue;
				}

				var startTime = DateTime.UtcNow;
				InvalidateEndPointSocket(endPoint);
				var invalidationTime = DateTime.UtcNow - startTime;
				Logger.Invoke(HttpLogLevel.Error, $"endpoint {endPoint.IPEndPoint.ToDisplayString()} invalidated after problem found in {invalidationTime}");
				// Returning hands control back to the caller, whose next call to GetEndPointSocket
				// creates a new socket for the end point after the invalidation.
				return;
			}
		}

		/// <summary>
		/// Dequeues a socket from the queue, which has previously been queued after a timeout
		/// </summary>
		protected (Socket Socket, IPEndPoint RemoteEndPoint)? PullDelayedSocket()
		{
			lock (_delayedSockets)
			{
				// Sockets that are no longer connected are dequeued and dropped, so the first
				// connected socket is returned and null only when the queue is empty.
				while (_delayedSockets.Count > 0)
				{
					var socketAndEndPoint = _delayedSockets.Dequeue();

					try
					{
						if (socketAndEndPoint.Socket.IsConnected(false))
							return (socketAndEndPoint);
					}
					catch (NullReferenceException)
					{
						if (socketAndEndPoint.Socket == null)
							Logger.Invoke(HttpLogLevel.Error, $"socket inner socket is null");
						else
							Logger.Invoke(HttpLogLevel.Error, $"something else is null");
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Pushes a socket after some timeout has expired - so that the accept socket can be reused
		/// </summary>
		/// <param name="socketAndEndPoint">The socket and end point.</param>
		protected void PushDelayedSocket((Socket Socket, IPEndPoint RemoteEndPoint) socketAndEndPoint)
        {
            try
            {
                Logger.Invoke(HttpLogLevel.Debug, $"Pushing socket from {socketAndEndPoint.RemoteEndPoint.ToDisplayString()}");
				lock (_delayedSockets)
                {
                    _delayedSockets.Enqueue(socketAndEndPoint);
                }
            }
            catch (SocketException)
            {
            }
        }

		/// <summary>
		/// Starts a timeout for the specified remote end point
		/// </summary>
		protected void StartPendingEndpoint(IPEndPoint remoteEndPoint)
        {
            // Tracking is skipped entirely when there is no limit function or it returns null for
            // this address; EndPendingEndpoint checks the same way so that starts and ends always
            // match.
            if (GetMaximumPendingConnectionsPerSocket == null)
                return;
            var maximum = GetMaximumPendingConnectionsPerSocket(remoteEndPoint.Address);
            if (maximum == null)
                return;
            lock (_pendingEndPoints)
            {
                // Entries are grouped by remote address and keyed by the full end point, so
                // several ports from one client each get their own entry.
                if (!_pendingEndPoints.TryGetValue(remoteEndPoint.Address, out var map))
                    _pendingEndPoints[remoteEndPoint.Address] = map = new Dictionary<IPEndPoint, DateTime>();
                ClearExpiredEndpoints(map);
				// Every pending entry expires 10 minutes after it starts, even if
				// EndPendingEndpoint is never called for it; expired entries are removed on the
				// next start or end for that same address.
				map[remoteEndPoint] = DateTime.UtcNow + TimeSpan.FromMinutes(10.0);
            }
        }

        /// <summary>
        /// Clears the expired endpoints.
        /// </summary>
        /// <param name="map">The map.</param>
        private static void ClearExpiredEndpoints(IDictionary<IPEndPoint, DateTime> map)
        {
            var now = DateTime.UtcNow;
            var expired = map.Where(kv => kv.Value <= now).Select(kv => kv.Key).ToArray();
            foreach (var deadEnd in expired)
                map.Remove(deadEnd);
        }

		/// <summary>
		/// Removes the specified end point timeout
		/// </summary>
		/// <param name="remoteEndPoint">The remote end point.</param>
		protected void EndPendingEndpoint(IPEndPoint remoteEndPoint)
        {
            if (GetMaximumPendingConnectionsPerSocket == null)
                return;
            var maximum = GetMaximumPendingConnectionsPerSocket(remoteEndPoint.Address);
            if (maximum == null)
                return;
            lock (_pendingEndPoints)
            {
                if (!_pendingEndPoints.TryGetValue(remoteEndPoint.Address, out var dictionary))
                    return;
                dictionary.Remove(remoteEndPoint);
                ClearExpiredEndpoints(dictionary);
                // The address entry is dropped once its last pending end point is gone, so the
                // outer map does not grow with clients that have left.
                if (dictionary.Count == 0)
                    _pendingEndPoints.Remove(remoteEndPoint.Address);
            }
        }

		/// <summary>
		/// Gets the name of an accepted thread for this end point
		/// </summary>
		protected static string GetAcceptThreadName(System.Net.EndPoint remoteEndPoint)
			=> !(remoteEndPoint is IPEndPoint ipEndPoint)
				? "A." + remoteEndPoint?.ToString()
				: "A·" + Convert.ToBase64String((ipEndPoint.AsIPv4EndPoint()?? ipEndPoint).Address.GetAddressBytes()).TrimEnd('=') + ":" + (ipEndPoint.AsIPv4EndPoint() ?? ipEndPoint).Port.ToString("x4");

		/// <summary>
		/// Registers current thread for the specified timeout.
		/// If timeout is exceed, the thread will be killed at next listen
		/// </summary>
		protected ThreadSpan CurrentThreadSpan(TimeSpan timeout)
			=> new ThreadSpan(this, timeout);

		/// <summary>
		/// Sets the timeout of a thread to the specified value
		/// </summary>
		private void KeepAliveThread(Thread thread, TimeSpan timeout)
		{
			lock (_threads)
			{
				// Only threads started through StartThread are in this map, so for pool threads or
				// any other thread the expiry is silently not set and they are never ended by the
				// watcher.
				if (_threads.TryGetValue(thread.ManagedThreadId, out var ownedThread))
					ownedThread.Expiry = DateTime.UtcNow + timeout;
			}
		}

		/// <summary>
		/// Clears the expiry of the thread
		/// </summary>
		private void ClearExpiry(Thread thread)
		{
			lock (_threads)
			{
				if (_threads.TryGetValue(thread.ManagedThreadId, out var ownedThread))
					ownedThread.Expiry = null;
			}
		}

		/// <summary>
		/// Starts the listener, and binds the specified dispatch object (which is is responsible for answering meaningful result)
		/// </summary>
		public void StartListen(Listener dispatch)
		{
			_listen = true;
			// start a worker thread which takes care of eliminating too old transfer workers
			if (!GetThreads(ThreadKind.Inactivity).Any())
				StartThread("Socket.Inactivity", WorkersWatcher, true, ThreadKind.Inactivity);
			SetupListenThreads(dispatch, "");
		}

		/// <summary>
		/// Starts all listener watchers, for all supported IP end points
		/// </summary>
		private void SetupListenThreads(Listener dispatch, string threadNameSuffix)
		{
			// The anonymous objects hold the dispatch object and the end point for each thread's
			// delegate, giving every thread its own end point.
			var watchContext = new
			{
				Parent = this,
				Dispatch = dispatch,
				ThreadNameSuffix = threadNameSuffix,
			};
			foreach (var ipEndPoint in _socketUses.Keys)
			{
				var endPointWatcher = new
				{
					EndPoint = ipEndPoint,
					Context = watchContext,
				};
				StartThread(
					"Watch" + endPointWatcher.EndPoint.IPEndPoint.ToDisplayString() + endPointWatcher.Context.ThreadNameSuffix,
					tc => endPointWatcher.Context.Parent.ListenerWatcher(endPointWatcher.Context.Dispatch, endPointWatcher.EndPoint,
						endPointWatcher.Context.ThreadNameSuffix), true,
                    SocketListener5<Listener>.ThreadKind.Listener);
			}
		}

        /// <summary>
        /// Represents a thread owned by this listener
        /// </summary>
        protected sealed class OwnedThread
        {
            public OwnedThread(Thread thread, ThreadKind kind)
            {
                Thread = thread;
                Kind = kind;
            }

            public Thread Thread { get; }

            public ThreadKind Kind { get; }

            public DateTime? Expiry { get; set; }
        }

        /// <summary>
        /// Thread kind
        /// </summary>
        protected enum ThreadKind
        {
            /// <summary>
            /// Time-outing watchers
            /// </summary>
            Inactivity,
            /// <summary>
            /// Real listener
            /// </summary>
            Listener,
            /// <summary>
            /// Real worker
            /// </summary>
            Worker,
        }

        /// <summary>
        /// Represents socket use: accepts the sockets being used
        /// </summary>
        protected sealed class SocketUse
        {
            private Socket _socket;
            public long Accepts;

            /// <summary>
            /// Gets or sets the socket.
            /// Never access _socket directly, she might not exists anymore
            /// </summary>
            public Socket Socket
            {
                get => _socket;
                set
                {
                    // Creation is stamped and Accepts reset on every assignment, including null,
                    // so MustRegenerate always measures from the latest change and not from when
                    // the socket was first created.
                    Creation = DateTime.UtcNow;
                    // close the previous
                    var previousSocket = _socket;
                    if (previousSocket != null)
                        previousSocket.TryShutdownAndClose();
                    _socket = value;
                    Accepts = 0;
                }
            }

            /// <summary>
            /// Gets the creation of this instance
            /// </summary>
            public DateTime Creation;
		}

        /// <summary>
        /// Represents an end point: couple address/port
        /// </summary>
        protected class EndPoint
        {
            private readonly IPEndPoint _ipEndPoint;
            private readonly bool _ssl;

            /// <summary>
            /// Initializes a new instance of the <see cref="EndPoint"/> class.
            /// </summary>
            public EndPoint(IPAddress address, int port, bool ssl)
            {
                _ipEndPoint = new IPEndPoint(address, port);
                _ssl = ssl;
            }

            /// <summary>
            /// Gets the IP address
            /// </summary>
            public IPEndPoint IPEndPoint => _ipEndPoint;

            /// <summary>
            /// Gets a value indicating whether this <see cref="EndPoint" /> is SSL.
            /// </summary>
            public bool Ssl => _ssl;

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                if (!(obj is EndPoint ipEndPoint))
                    return false;
                return IPEndPoint.Equals(ipEndPoint.IPEndPoint) && Ssl == ipEndPoint.Ssl;
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
            /// </returns>
            public override int GetHashCode()
            {
				// The hash mixes in the ssl flag so that the same address and port with and
				// without ssl give different keys, matching Equals.
				return IPEndPoint.GetHashCode() ^ (Ssl ? 12 : 46);
            }
        }

        /// <summary>
        /// An object that contains an activity counter: if one sees it is not changed, nothing happened
        /// </summary>
        protected class ListenerActivity
        {
            /// <summary>
            /// A thread-safe activity counter
            /// </summary>
            public long Activity;

            /// <summary>
            /// Simply increments the activity counter
            /// </summary>
            public void Increment()
            {
                var result = Interlocked.Increment(ref Activity);
            }
        }

        /// <summary>
        /// A span: when disposed, roll back the expiry time of the thread
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        protected sealed class ThreadSpan : IDisposable
		{
			private readonly SocketListener5<Listener> _socketListener;
			private readonly Thread _thread;

			public ThreadSpan(SocketListener5<Listener> socketListener, TimeSpan timeout)
			{
				_socketListener = socketListener;
				_thread = System.Threading.Thread.CurrentThread;
				_socketListener.KeepAliveThread(_thread, timeout);
			}

            /// <summary>
            /// Rolls back the thread.
            /// </summary>
            public void Dispose()
            {
				// Disposing clears the expiry completely instead of restoring an earlier value, so
				// the thread can no longer be ended by the watcher.
				_socketListener.ClearExpiry(_thread);
            }

            /// <summary>
            /// Sets the keep alive timeout
            /// </summary>
            public void KeepAlive()
            {
                // The parameterless keep-alive pushes the expiry two hours past the current time.
                KeepAlive(TimeSpan.FromHours(2.0));
            }

            /// <summary>
            /// Sets the keep alive timeout
            /// </summary>
            public void KeepAlive(TimeSpan timeout)
            {
                _socketListener.KeepAliveThread(_thread, timeout);
            }
        }

        /// <summary>
        /// Accept parameters
        /// </summary>
        protected sealed class AcceptParameters
        {
            /// <summary>
            /// Server socket
            /// </summary>
            public Socket Socket;
            /// <summary>
            /// Remote end point
            /// </summary>
            public IPEndPoint RemoteEndPoint;
            /// <summary>
            /// Dispatching object
            /// </summary>
            public Listener Dispatch;
            /// <summary>
            /// Indicates whether SSL is used
            /// </summary>
            public bool Ssl;
        }
    }
}
