using System;
using System.Collections.Generic;
using System.Reflection;
using GalrozaOne.Utility;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Events
{
    /// <summary>
    /// Weak event implementation
    /// </summary>
    /// <typeparam name="TEventArgs"></typeparam>
    public class WeakEvent<TEventArgs> : ICloneable
    {
        private readonly IList<WeakHandler> _list = new List<WeakHandler>();

        /// <summary>
        /// Returns true if list is empty
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty
        {
            get { lock (_list) return _list.Count == 0; }
        }

        /// <summary>
        /// Adds a specified event
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="select">The select function; comparator if there is need to suppress</param>
        /// <param name="referenceOverride"></param>
        /// <exception cref="System.ArgumentException">Delegate must be of type Action&lt;object,TEventArgs&gt;</exception>
        public void Add(Action<object, TEventArgs>? eventHandler, Func<TEventArgs, bool>? select = null, object referenceOverride = null) =>
            Add((Delegate)eventHandler, select, referenceOverride);

        /// <summary>
        /// Adds a specified event, kept as long as <paramref name="owner"/> lives (instead of the handler's target).
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="owner">The object the subscription lives with.</param>
        /// <param name="select">The select function; comparator if there is need to suppress</param>
        public void Add(Action<object, TEventArgs>? eventHandler, object owner, Func<TEventArgs, bool>? select = null) =>
            Add((Delegate)eventHandler, select, owner);

        /// <summary>
        /// Adds a specified event
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="select">The select function; comparator if there is need to suppress</param>
        /// <param name="referenceOverride"></param>
        /// <exception cref="System.ArgumentException">
        /// Delegate can not be a static method or related to nothing
        /// or
        /// Delegate must be of type Action&lt;object,TEventArgs&gt;
        /// </exception>
        public void Add(Delegate eventHandler, Func<TEventArgs, bool>? select = null, object referenceOverride = null)
        {
            // The weak reference tracks referenceOverride when given, so the handler lives as long
            // as that object rather than the delegate target.
            var reference = referenceOverride ?? eventHandler.Target;
            // Static delegates have no target, so without an override there is nothing to track
            // and the handler could never be collected.
            if (reference == null)
                throw new ArgumentException("Delegate can not be a static method or related to nothing");
            var paramTypes = eventHandler.Method.GetParameters();
            // The second parameter may be any base type of TEventArgs, so a handler taking object
            // or a base class is accepted.
            if (paramTypes.Length != 2 || paramTypes[0].ParameterType != typeof(object)
                                       || !paramTypes[1].ParameterType.IsAssignableFrom(typeof(TEventArgs)))
                throw new ArgumentException("Delegate must be of type Action<object,TEventArgs>");

            // The target is held strongly only when an override is given; with no override the
            // target is the weak reference itself and is resolved when the event is raised.
            var wh = new WeakHandler(new WeakReference(reference), eventHandler.Method,
                referenceOverride != null ? eventHandler.Target : null, select);
            lock (_list)
            {
                // AddOnce relies on WeakHandler.Equals, so adding the same method, reference and
                // select function twice keeps one entry.
                _list.AddOnce(wh);
            }
        }

        /// <summary>
        /// Raises all handled subscriptions.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TEventArgs"/> instance containing the event data.</param>
        public void Raise(object sender, TEventArgs e)
        {
            // One argument array is shared by all invocations.
            var args = new[] { sender, e };
            foreach (var (target, method) in GetMethodList(e))
            {
                try
                {
                    // Handlers run after the lock is released, so a handler may add or remove
                    // subscriptions while the event is raised.
                    method.Invoke(target, args);
                }
                catch (TargetInvocationException tiEx)
                {
                    // Reflection wraps handler exceptions; the inner one is rethrown with its
                    // stack trace kept, and later handlers are not called.
                    throw tiEx.InnerException.PreserveStackTrace();
                }
            }
        }

        // returns target and methods list, preventing event raising while retrieving list
        // corresponding with e
        private IEnumerable<(object, MethodInfo)> GetMethodList(TEventArgs e)
        {
            // iterating methods one by one to avoid long lock
            var invocationList = new List<(object, MethodInfo)>();
            lock (_list)
            {
                // The index advances only when nothing is removed, so the entry shifted into slot
                // i is not skipped.
                for (var i = 0; i < _list.Count;)
                {
                    var handlerDefinition = _list[i];
                    var liveReference = handlerDefinition?.GetReference().Target;
                    if (liveReference == null)
                        // target no longer there, remove it now
                        _list.RemoveAt(i);
                    else
                    {
                        // The select function runs under the list lock, so it must not touch this
                        // event.
                        if (handlerDefinition.GetSelect() == null || handlerDefinition.GetSelect().Invoke(e))
                            invocationList.Add((handlerDefinition.GetTarget() ?? liveReference, handlerDefinition.GetMethod()));
                        i++;
                    }
                }
            }
            return invocationList;
        }

        /// <summary>
        /// Clones the event container.
        /// NOT the content references!
        /// </summary>
        /// <returns></returns>
        public WeakEvent<TEventArgs> Clone()
        {
            var weakEvent = new WeakEvent<TEventArgs>();
            lock (_list)
            {
                // Both events share the same WeakHandler instances; only the list is new.
                weakEvent._list.AddRange(_list);
            }
            return weakEvent;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        sealed private class WeakHandler
        {
            private readonly WeakReference _reference;
            private readonly MethodInfo _method;
            private readonly object _target;
            private readonly Func<TEventArgs, bool>? _select;

            public WeakHandler(WeakReference reference, MethodInfo method, object target, Func<TEventArgs, bool>? select)
            {
                _reference = reference;
                _method = method;
                _target = target;
                _select = select;
            }

            public WeakReference GetReference() => _reference;

            public MethodInfo GetMethod() => _method;

            public object GetTarget() => _target;

            public Func<TEventArgs, bool>? GetSelect() => _select;

            public override bool Equals(object? o)
            {
                if (o is not WeakHandler wh)
                    return false;
                // Equality compares the live referenced object, so two handlers whose references
                // have both been collected compare equal.
                return (GetMethod() == wh.GetMethod() &&
                        GetReference().Target == wh.GetReference().Target &&
                        GetSelect() == wh.GetSelect());
            }

            /// <summary>
            /// Hash uses only the method so it stays stable when the weak reference is collected.
            /// </summary>
            public override int GetHashCode() => GetMethod().GetHashCode();
        }
    }
}
