using GalrozaOne.Log;
using System;

namespace GalrozaOne.Dimensional
{

    /// <summary>
    /// Instance extensions
    /// </summary>
    public static class InstanceExtensions
    {
        /// <summary>
        /// If gets a value the given action is performed.
        /// </summary>
        /// <typeparam name="TValue">Type of the value</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="log9Entry">The log9 entry.</param>
        /// <param name="action">The action.</param>
        public static void IfGet<TValue>(this Instance<TValue> instance, Log9Entry? log9Entry, Action<TValue> action) where TValue : AnyValue
        {
            // The action runs only when a value is obtained; otherwise nothing happens and nothing
            // is returned.
            var value = instance.TryGet(log9Entry);
            if (value is not null)
                action(value);
        }
    }
}
