using System.Reflection;

namespace GalrozaOne.MetaAssembly.Utility;

/// <summary>
/// Member accessor, but it can be kept as a field: provides get/set on an unknown type.
/// </summary>
/// <typeparam name="TMember">The type of the m.</typeparam>
public class AutoMemberAccessor<TMember>
{
    /// <summary>
    /// The name
    /// </summary>
    private readonly string _memberName;
    /// <summary>
    /// The delegate
    /// </summary>
    private MemberAccessor<TMember> _delegate;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoMemberAccessor{TMember}"/> class.
    /// </summary>
    /// <param name="memberName">Name of the member.</param>
    public AutoMemberAccessor(string memberName)
    {
        // No member is resolved until the first access.
        _memberName = memberName;
        _delegate = null;
    }

    /// <summary>
    /// Gets or sets the <see cref="TMember"/> with the specified o.
    /// </summary>
    /// <value>
    /// The <see cref="TMember"/>.
    /// </value>
    /// <param name="o">The o.</param>
    /// <returns></returns>
    public TMember this[object o]
    {
        get => GetValue(o);
        set => SetValue(o, value);
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <param name="o">The o.</param>
    /// <returns></returns>
    public TMember GetValue(object o)
    {
        return GetDelegate(o).GetValue(o);
    }

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="o">The o.</param>
    /// <param name="value">The value.</param>
    public void SetValue(object o, TMember value)
    {
        GetDelegate(o).SetValue(o, value);
    }

    /// <summary>
    /// Gets the delegate.
    /// </summary>
    /// <param name="o">The o.</param>
    /// <returns></returns>
    private MemberAccessor<TMember> GetDelegate(object o)
    {
        // The accessor is resolved from the first object passed in and then cached, so every later
        // object is assumed to be of the same type.
        return _delegate ?? (_delegate = MemberAccessor<TMember>.TryCreate(o, _memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty));
    }
}
