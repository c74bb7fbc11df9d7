using System;
using System.Reflection;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Typed version of class that points to "something" (field / property) of an object.
    /// </summary>
    public partial class MemberAccessor<TMember> : MemberAccessor
    {
        /// <summary>
        /// Provides access to value in array-like manner.
        /// </summary>
        /// <value>
        /// The <see cref="TMember"/>.
        /// </value>
        public TMember this[object o]
        {
            // Casting a null result to a non-nullable value type throws.
            get => (TMember)base[o];
            set => base[o] = value;
        }

        /// <summary>
        /// Typed version for GetValue.
        /// </summary>
        /// <param name="instance">Instance to be modified. If instance is a Type, then it is a static member.</param>
        /// <returns></returns>
        public TMember? GetValue(object instance)
        {
            return (TMember?)base.GetValue(instance);
        }

        /// <summary>
        /// Typed version for SetValue.
        /// </summary>
        /// <param name="instance">Instance to be modified. If instance is a Type, then it is a static member.</param>
        /// <param name="value">The new value.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void SetValue(object instance, TMember? value)
        {
            base.SetValue(instance, value);
        }

        /// <summary>
        /// Hides the base versions so the result is typed; it needs a MemberAccessor&lt;TMember&gt;
        /// constructor taking a MemberInfo.
        /// </summary>
        public static new MemberAccessor<TMember>? TryCreate(Type t, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty)
        {
            var members = t.GetMember(memberName, bindingFlags);
            // Zero or several matches give null.
            if (members.Length == 1)
                return new MemberAccessor<TMember>(members[0]);
            return null;
        }

        public static new MemberAccessor<TMember>? TryCreate(object o, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty)
        {
            return TryCreate(o.GetType(), memberName, bindingFlags);
        }
    }
}
