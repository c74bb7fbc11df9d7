using System;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// A problem found while reading the configuration stack (a value that does not convert, …).
    /// Two errors are equal when they are of the same kind and say the same.
    /// </summary>
    public abstract class ConfigurationStackErrorEventArgs : EventArgs
    {
        protected abstract bool InstanceEquals(object obj);

        public override bool Equals(object? obj) => obj != null && obj.GetType() == GetType() && InstanceEquals(obj);

        public override int GetHashCode() => GetType().GetHashCode();
    }
}
