using System;
using System.Linq.Expressions;
using System.Reflection;

namespace GalrozaOne.MetaAssembly.Utility;

/// <summary>
/// Member accessor with a member type
/// </summary>
/// <typeparam name="TMember">The type of the member.</typeparam>
public partial class MemberAccessor<TMember> : MemberAccessor
{
    /// <summary>
    /// Item accessor.
    /// </summary>
    /// <param name="o">The instance.</param>
    /// <returns>the member value</returns>
    public new TMember this[object o]
    {
        get => (TMember)base[o];
        set => base[o] = value!;
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <param name="instance">If not specified, static value is returned.</param>
    /// <returns>the member value</returns>
    public new TMember GetValue(object instance) => (TMember)base.GetValue(instance)!;

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <param name="value">The value.</param>
    public void SetValue(object instance, TMember value) => base.SetValue(instance, value);

    /// <summary>
    /// Tries to create a <see cref="MemberAccessor" />
    /// </summary>
    /// <param name="t">The type.</param>
    /// <param name="memberName">Name of the target member.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <returns>new instance</returns>
    public static new MemberAccessor<TMember>? TryCreate(Type t, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.SetField | BindingFlags.SetProperty)
    {
        var members = t.GetMember(memberName, bindingFlags);
        if (members.Length == 1)
            return new MemberAccessor<TMember>(members[0], false);
        return null;
    }

    /// <summary>
    /// Tries to create a <see cref="MemberAccessor" />
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="memberName">Name of the target member.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <returns>new instance</returns>
    public static new MemberAccessor<TMember>? TryCreate(object o, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.SetField | BindingFlags.SetProperty) => TryCreate(o.GetType(), memberName, bindingFlags);
}
