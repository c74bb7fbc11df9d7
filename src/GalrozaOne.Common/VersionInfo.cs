/// <summary>
/// Immutable pair holding a version line and a runtime version, with value equality, hashing and a
/// braced ToString. Both fields are hidden from the debugger view and are exposed only through
/// GetVersionLine and GetDotNetRuntimeVersion.
/// </summary>
internal sealed class VersionInfo<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 versionLine;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 dotNetRuntimeVersion;

    #region Constructors

    [System.Diagnostics.DebuggerHidden]
    public VersionInfo(T0 versionLine, T1 dotNetRuntimeVersion)
    {
        this.versionLine = versionLine;
        this.dotNetRuntimeVersion = dotNetRuntimeVersion;
    }

    #endregion

    #region Properties

    #region GetVersionLine

    public T0 GetVersionLine()
    {
        return versionLine;
    }

    #endregion
    #region GetDotNetRuntimeVersion

    public T1 GetDotNetRuntimeVersion()
    {
        return dotNetRuntimeVersion;
    }

    #endregion

    #endregion

    #region Methods

    #region Object

    #region Equals

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        VersionInfo<T0, T1> other = obj as VersionInfo<T0, T1>;
        // A reference match returns true at once; other is null when obj is null or not this exact
        // generic type.
        if (this == other)
            return true;
        // The version lines must match before the runtime versions are compared; both use their
        // type's default comparer.
        if (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(versionLine, other.versionLine))
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(dotNetRuntimeVersion, other.dotNetRuntimeVersion);
        return false;
    }

    #endregion

    #region GetHashCode

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // The version line's hash is offset by a seed and multiplied before the runtime version's
        // hash is added, so field order affects the result.
        int hash = (1406152006 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(versionLine)) * -1521134295;
        return hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(dotNetRuntimeVersion);
    }

    #endregion

    #region ToString

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        System.IFormatProvider provider = null;
        T0 first = versionLine;
        string firstText = null;
        // Only non-null values are converted; a null one is printed as empty text.
        if (first != null)
            firstText = first.ToString();
        T1 second = dotNetRuntimeVersion;
        string secondText = null;
        if (second != null)
            secondText = second.ToString();
        // Literal braces come from the doubled braces, e.g. { versionLine = X,
        // dotNetRuntimeVersion = Y }.
        return System.String.Format(provider, "{{ versionLine = {0}, dotNetRuntimeVersion = {1} }}", new object[] { firstText, secondText });
    }

    #endregion

    #endregion

    #endregion
}
