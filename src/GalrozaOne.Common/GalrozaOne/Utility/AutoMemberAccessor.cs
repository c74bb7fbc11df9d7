using System.Reflection;

namespace GalrozaOne.Utility;

/// <summary>
/// Automatic access to an unknown yet member.
/// </summary>
/// <typeparam name="TMember"></typeparam>
public class AutoMemberAccessor<TMember>
{
    private readonly string _memberName;
    /// <summary>
    /// Resolved lazily from the first target seen, then reused for every later object, so all
    /// targets are expected to share the first one's member layout.
    /// </summary>
    private MemberAccessor<TMember>? _memberAccessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoMemberAccessor{TMember}" /> class.
    /// </summary>
    /// <param name="memberName">Name of the member.</param>
    public AutoMemberAccessor(string memberName)
    {
        _memberName = memberName;
        _memberAccessor = null;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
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
        return GetMemberAccessor(o).GetValue(o);
    }

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="o">The o.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public void SetValue(object o, TMember value)
    {
        GetMemberAccessor(o).SetValue(o, value);
    }

    /// <summary>
    /// Gets the member accessor.
    /// </summary>
    /// <param name="target">The target object.</param>
    /// <returns></returns>
    private MemberAccessor<TMember> GetMemberAccessor(object target)
    {
        // Lookup covers public and non-public instance fields and properties; a null result is not
        // cached, so lookup is retried on the next call.
        return _memberAccessor ??= MemberAccessor<TMember>.TryCreate(target, _memberName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                BindingFlags.SetField | BindingFlags.SetProperty | BindingFlags.GetField | BindingFlags.GetProperty);
    }
}
