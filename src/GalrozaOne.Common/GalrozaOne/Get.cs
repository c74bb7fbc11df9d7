using System;

namespace GalrozaOne
{
    /// <summary>
    /// Factory methods used by the implicit conversions of Get&lt;TValue&gt;.
    /// </summary>
    public static class Get
    {
        public static Get<TValue> FromValue<TValue>(TValue value)
        {
            return new GetValueImpl<TValue>(value);
        }

        public static Get<TValue> FromLoad<TValue>(Func<TValue> loadValue)
        {
            return new GetDelegateImpl<TValue>(loadValue);
        }
    }

    /// <summary>
    /// Class that allows to define a value, given directly or loaded by a delegate.
    /// If you want to pass this as a method, use Func{}
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public abstract class Get<TValue>
    {
        public abstract TValue Value { get; }

        /// <summary>
        /// Every conversion back to TValue reads Value again.
        /// </summary>
        public static implicit operator TValue(Get<TValue> get) => get.Value;

        /// <summary>
        /// Lets a plain value or a Func&lt;TValue&gt; be passed wherever a Get&lt;TValue&gt; is
        /// expected.
        /// </summary>
        public static implicit operator Get<TValue>(TValue value) => Get.FromValue(value);

        public static implicit operator Get<TValue>(Func<TValue> loadValue) => Get.FromLoad(loadValue);
    }
}
