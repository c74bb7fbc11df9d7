/// <summary>
/// Immutable pair of a path value and a second path-related value, with value equality, hashing and
/// a braced ToString. Neither field is shown in the debugger, and both are read through GetPath and
/// GetFsAndPath.
/// </summary>
internal sealed class PathEntry<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 path;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 fsAndPath;

    #region Constructors

    [System.Diagnostics.DebuggerHidden]
    public PathEntry(T0 path, T1 fsAndPath)
    {
        this.path = path;
        this.fsAndPath = fsAndPath;
    }

    #endregion

    #region Properties

    #region GetPath

    public T0 GetPath()
    {
        return path;
    }

    #endregion
    #region GetFsAndPath

    public T1 GetFsAndPath()
    {
        return fsAndPath;
    }

    #endregion

    #endregion

    #region Methods

    #region Object

    #region Equals

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        PathEntry<T0, T1> other = obj as PathEntry<T0, T1>;
        // Same reference means equal; a null or mistyped obj leaves other null, so the test falls
        // through.
        if (this == other)
            return true;
        // Both fields must match under their default comparers; a different type or different type
        // arguments give false.
        if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(path, other.path))
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(fsAndPath, other.fsAndPath);
        return false;
    }

    #endregion

    #region GetHashCode

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Combines the path hash with a seed and a multiplier, then adds the second hash; equal
        // pairs always hash alike.
        int hash = (774926896 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(path)) * -1521134295;
        return hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(fsAndPath);
    }

    #endregion

    #region ToString

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        System.IFormatProvider provider = null;
        T0 first = path;
        string firstText = null;
        // Null fields are left as null text, which String.Format prints as empty.
        if (first != null)
            firstText = first.ToString();
        T1 second = fsAndPath;
        string secondText = null;
        if (second != null)
            secondText = second.ToString();
        // Double braces produce literal braces around the listed fields.
        return System.String.Format(provider, "{{ path = {0}, fsAndPath = {1} }}", new object[] { firstText, secondText });
    }

    #endregion

    #endregion

    #endregion
}
