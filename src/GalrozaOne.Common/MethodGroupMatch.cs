/// <summary>
/// Immutable pair of two values with value-based equality, hashing and a braced ToString. Both
/// fields are hidden from the debugger view and are read through GetFirst and GetSecond.
/// </summary>
internal sealed class MethodGroupMatch<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 methods;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 parameter;

    #region Constructors

    [System.Diagnostics.DebuggerHidden]
    public MethodGroupMatch(T0 methods, T1 parameter)
    {
        this.methods = methods;
        this.parameter = parameter;
    }

    #endregion

    #region Properties

    #region GetFirst

    public T0 GetFirst()
    {
        return methods;
    }

    #endregion
    #region GetSecond

    public T1 GetSecond()
    {
        return parameter;
    }

    #endregion

    #endregion

    #region Methods

    #region Object

    #region Equals

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        MethodGroupMatch<T0, T1> other = obj as MethodGroupMatch<T0, T1>;
        // Reference identity short-circuits; if obj is null or of another type, other is null and
        // this test fails for a live instance.
        if (this == other)
            return true;
        // The as-cast yields null for a different type or different type arguments, so such
        // objects never compare equal.
        if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(methods, other.methods))
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(parameter, other.parameter);
        return false;
    }

    #endregion

    #region GetHashCode

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Each field hash is folded in turn with a seed and a multiplier, so swapping the two
        // values generally changes the result.
        int hash = (-148592230 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(methods)) * -1521134295;
        return hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(parameter);
    }

    #endregion

    #region ToString

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        System.IFormatProvider provider = null;
        T0 first = methods;
        string firstText = null;
        // A null field stays null here, and String.Format renders it as empty text.
        if (first != null)
            firstText = first.ToString();
        T1 second = parameter;
        string secondText = null;
        if (second != null)
            secondText = second.ToString();
        // Doubled braces in the format string print as literal braces, giving text such as {
        // methods = A, p = B }.
        return System.String.Format(provider, "{{ methods = {0}, p = {1} }}", new object[] { firstText, secondText });
    }

    #endregion

    #endregion

    #endregion
}
