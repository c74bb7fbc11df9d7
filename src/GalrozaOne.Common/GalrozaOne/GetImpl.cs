using System;

namespace GalrozaOne
{
    /// <summary>
    /// A <see cref="Get{TValue}"/> holding its value.
    /// </summary>
    internal sealed class GetValueImpl<TValue>(TValue value) : Get<TValue>
    {
        public override TValue Value => value;
    }

    /// <summary>
    /// A <see cref="Get{TValue}"/> that loads its value through the delegate at each read.
    /// </summary>
    internal sealed class GetDelegateImpl<TValue>(Func<TValue> loadValue) : Get<TValue>
    {
        public override TValue Value => loadValue();
    }
}
