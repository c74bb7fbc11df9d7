using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalrozaOne.Threading
{
    /// <summary>
    /// Context for coro, and for some libraries (stateless, culture, ...): 
    /// </summary>
    public class FiberContext : ICloneable, IContextBag
    {
        /// <summary>
        /// The same table is the lock object for reads, writes and clones, so every access to one
        /// context serialises on it.
        /// </summary>
        private readonly Hashtable _data;

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="FiberContext"/> class.
        /// </summary>
        public FiberContext() : this(new Hashtable())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FiberContext"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        private FiberContext(Hashtable data)
        {
            _data = data;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        private Hashtable GetData()
        {
            return _data;
        }

        /// <summary>
        /// Gets the current data.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static FiberContext Current
        {
            get { return Fiber.Current.Context; }
        }

        /// <summary>
        /// Gets or sets the value with the specified key.
        /// </summary>
        /// <value>
        /// The <see cref="System.Object"/>.
        /// </value>
        public object this[string key]
        {
            get
            {
                lock (GetData())
                    return GetData()[key];
            }
            set
            {
                lock (GetData())
                    GetData()[key] = value;
            }
        }

        public bool HasValue(string key)
        {
            // Unlike the indexer, this reads without taking the lock.
            return GetData().ContainsKey(key);
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void SetData(string key, object value)
        {
            Current[key] = value;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static object GetData(string key)
        {
            return Current[key];
        }

        /// <summary>
        /// Deletes the data.
        /// </summary>
        /// <param name="key">The key.</param>
        public static void DeleteData(string key)
        {
            // Removes under the same lock the indexer uses.
            var data = Current.GetData();
            lock (data)
                data.Remove(key);
        }

        #region Clone/Copy

        /// <summary>
        /// Clones (explicit interface for ICloneable).
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Values that implement ICloneable are cloned, others are shared by reference between the
        /// two contexts; the copy is shallow below that level.
        /// </summary>
        public FiberContext Clone()
        {
            Hashtable cloneData = new Hashtable();
            // Locking during enumeration keeps a concurrent write from invalidating the iterator.
            lock (GetData())
                foreach (DictionaryEntry kv in GetData())
                {
                    if (kv.Value is ICloneable clone)
                        cloneData[kv.Key] = clone.Clone();
                    else
                        cloneData[kv.Key] = kv.Value;
                }
            return new FiberContext(cloneData);
        }

        #endregion

        /// <summary>
        /// Gets unique instance object within the context; on fiber basis
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static TResult GetOrCreate<TResult>(string key) where TResult : class, new()
        {
            return GetOrCreate(key, () => new TResult());
        }

        /// <summary>
        /// Gets unique instance object within the context; on fiber basis
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="ctor">The constructor.</param>
        /// <returns></returns>
        public static TResult GetOrCreate<TResult>(string key, Func<TResult> ctor)
        {
            var data = GetData(key);
            // A missing key gives null, which fails the type test, so the value is created; a
            // value of another type under the same key is replaced.
            if (data is TResult)
                return (TResult)data;
            // The read and the write take the lock separately, so two callers on one context can
            // both create an instance and the last write wins.
            var instance = ctor();
            SetData(key, instance);
            return instance;
        }
    }

}
