using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// This key is immutable and compares by value, so equal parent path, path and version make equal
/// dictionary keys.
/// </summary>
internal sealed class PathVersionKey<T0, T1, T2>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 _parentPath;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 _path;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 _version;

    /// <summary>
    ///     Initializes a new instance of the <see cref="PathVersionKey{T0, T1, T2}"/> class.
    /// </summary>
    /// <param name="parentPath">The parent path.</param>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    [DebuggerHidden]
    public PathVersionKey(T0 parentPath, T1 path, T2 version)
    {
        _parentPath = parentPath;
        _path = path;
        _version = version;
    }

    /// <summary>
    ///     Gets the parent path.
    /// </summary>
    public T0 GetParentPath() => _parentPath;

    /// <summary>
    ///     Gets the path.
    /// </summary>
    public T1 GetPath() => _path;

    /// <summary>
    ///     Gets the version.
    /// </summary>
    public T2 GetVersion() => _version;

    /// <summary>
    ///     Determines whether this instance and another specified object have the same value.
    /// </summary>
    /// <param name="obj">
    ///     The object to compare to this instance.
    /// </param>
    /// <returns>
    ///     <see langword="true"/> if <paramref name="obj"/> is a <see cref="PathVersionKey{T0, T1, T2}"/> instance equal to
    ///     the value of this instance.
    /// </returns>
    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        var other = obj as PathVersionKey<T0, T1, T2>;
        // A reference match short-circuits the field comparisons; an object of another type
        // becomes null here and compares unequal.
        if ((object)this == (object?)other)
            return true;

        return other != null
               && EqualityComparer<T0>.Default.Equals(_parentPath, other._parentPath)
               && EqualityComparer<T1>.Default.Equals(_path, other._path)
               && EqualityComparer<T2>.Default.Equals(_version, other._version);
    }

    /// <summary>
    ///     Computes a hash code used to identify this instance.
    /// </summary>
    /// <returns>
    ///     A hash code used to identify this instance.
    /// </returns>
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash mixes the fields in order with a fixed seed and multiplier, so swapping values
        // between fields changes the hash. The arithmetic may overflow; in the default unchecked
        // context it wraps, and in a checked context it would throw.
        var hash = (730875716 + EqualityComparer<T0>.Default.GetHashCode(_parentPath!)) * -1521134295;
        hash = (hash + EqualityComparer<T1>.Default.GetHashCode(_path!)) * -1521134295;
        return hash + EqualityComparer<T2>.Default.GetHashCode(_version!);
    }

    /// <summary>
    ///     Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    ///     A string that represents the current object.
    /// </returns>
    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider? formatProvider = null;
        // Doubled braces print as literal braces around the listed fields.
        var format = "{{ ParentPath = {0}, Path = {1}, Version = {2} }}";
        var array = new object?[3];
        // Null fields are passed as null, and string.Format renders them as empty text.
        array[0] = _parentPath?.ToString();
        array[1] = _path?.ToString();
        array[2] = _version?.ToString();
        return string.Format(formatProvider, format, array);
    }
}
