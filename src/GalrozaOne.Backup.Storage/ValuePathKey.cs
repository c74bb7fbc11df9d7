/*
 * Pairs a value with a path as an immutable key with value equality: two instances with equal
 * parts compare equal and hash alike, so the pair can key a dictionary or set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class ValuePathKey<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 _value;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 _path;

    [DebuggerHidden]
    public ValuePathKey(T0 value, T1 path)
    {
        _value = value;
        _path = path;
    }

    public T0 GetValue() => _value;

    public T1 GetPath() => _path;

    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        var other = obj as ValuePathKey<T0, T1>;
        // When obj is not this key type, other is null and the reference check fails, so the null
        // test below returns false.
        if ((object)this == (object?)other)
            return true;

        return other != null
               && EqualityComparer<T0>.Default.Equals(_value, other._value)
               && EqualityComparer<T1>.Default.Equals(_path, other._path);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Combines both part hashes from the same default comparers Equals uses, so equal keys
        // always hash equally.
        var hash = (442072973 + EqualityComparer<T0>.Default.GetHashCode(_value!)) * -1521134295;
        return hash + EqualityComparer<T1>.Default.GetHashCode(_path!);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider? formatProvider = null;
        // Doubled braces print as literal braces, giving text such as "{ v = 3, path = a }".
        var format = "{{ v = {0}, path = {1} }}";
        var array = new object?[2];
        array[0] = _value?.ToString();
        array[1] = _path?.ToString();
        return string.Format(formatProvider, format, array);
    }
}
