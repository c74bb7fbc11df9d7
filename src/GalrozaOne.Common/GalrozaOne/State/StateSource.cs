/*
 * Binds the members of one object that carry a StateAttribute, or one member chosen by name, as
 * MemberBinding values, and passes on the object's INotifyPropertyChanged notifications only for
 * bound properties. The subscriber delegate is changed with lock-free compare-and-swap loops, so
 * handlers can be added and removed from several threads at once.
 */
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace GalrozaOne.State;

public class StateSource
{
    private readonly MemberBinding[] _StateMembers;
    public StateSource(object o)
    {
        _StateMembers = StateMembers(o).ToArray();
        RegisterPropertyChanged(o);
    }
    public StateSource(object o, string memberName)
    {
        // Single throws unless exactly one public member has this name, so an overloaded name
        // fails here.
        var member = o.GetType().GetMember(memberName).Single();
        _StateMembers = new MemberBinding(o, member, false).ToSingleton();
        RegisterPropertyChanged(o);
    }
    internal MemberBinding[] GetMembers()
    {
        return _StateMembers;
    }
    internal void AddPropertyChanged(PropertyChangedEventHandler PropertyChanged)
    {
        // Read once; each retry reuses the value CompareExchange returned, so the loop starts from
        // the current list.
        PropertyChangedEventHandler initialHandler = _PropertyChanged;
        PropertyChangedEventHandler a;
        PropertyChangedEventHandler comparand;
        do
        {
            a = initialHandler;
            comparand = (PropertyChangedEventHandler)Delegate.Combine(a, PropertyChanged);
            // The swap only succeeds if no other thread changed the field since it was read;
            // otherwise the loop rebuilds from the newer list, and no handler is lost.
            initialHandler = Interlocked.CompareExchange(ref _PropertyChanged, comparand, a);
        } while ((object)initialHandler != a);
    }

    internal void RemovePropertyChanged(PropertyChangedEventHandler PropertyChanged)
    {
        PropertyChangedEventHandler initialHandler = _PropertyChanged;
        PropertyChangedEventHandler a;
        PropertyChangedEventHandler comparand;
        do
        {
            a = initialHandler;
            comparand = (PropertyChangedEventHandler)Delegate.Remove(a, PropertyChanged);
            initialHandler = Interlocked.CompareExchange(ref _PropertyChanged, comparand, a);
        } while ((object)initialHandler != a);
    }

    private PropertyChangedEventHandler _PropertyChanged;
    private void RegisterPropertyChanged(object o)
    {
        // if we can register on parent, just go
        o.IfType<INotifyPropertyChanged>(inpc => inpc.PropertyChanged += OnPropertyChanged);
    }
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Copying to a local keeps a concurrent removal from nulling the delegate between the
        // check and the call. A null or empty PropertyName matches no member, so it is not passed
        // on.
        var PropertyChanged = _PropertyChanged;
        if (PropertyChanged == null)
            return;
        // only send notification is one of our properties has changed
        if (GetMembers().Any(o => o.GetMember() is PropertyInfo && o.GetMember().Name == e.PropertyName))
            PropertyChanged(sender, e);
    }
    /// <summary>
    /// Gets the properties to snapshot
    /// </summary>
    /// <param name="type">The type.</param>
    private static IEnumerable<Tuple<MemberInfo, StateAttribute>> GetStateAttributes(Type type)
    {
        // FlattenHierarchy only has an effect on static members, so inherited public instance
        // members are found by the Instance flag alone.
        foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
        {
            var attribute = member.GetCustomAttribute<StateAttribute>();
            if (attribute != null)
                yield return Tuple.Create(member, attribute);
        }
    }
    /// <summary>
    /// Gets the state members.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private static IEnumerable<MemberBinding> StateMembers(object value)
    {
        foreach (var t in GetStateAttributes(value.GetType()))
            yield return new MemberBinding(value, t.Item1, t.Item2.Sequence);
    }
    public override bool Equals(object obj)
    {
        var ss = obj as StateSource;
        if (ss == null) return false;
        // Order matters: the same bindings in a different order are not equal.
        return _StateMembers.SequenceEqual(ss._StateMembers);
    }
    public override int GetHashCode()
    {
        // XOR ignores order, which stays consistent with Equals, since equal sequences give equal
        // hashes.
        return _StateMembers.Aggregate(0, (a, b) => a ^ b.GetHashCode());
    }
}
