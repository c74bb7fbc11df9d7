using System;
using System.Collections.Generic;

namespace GalrozaOne.MetaAssembly.Utility;

/// <summary>
/// A comparer built as lambdas
/// </summary>
/// <typeparam name="T">comparison type</typeparam>
public class LambdaComparer<T> : IEqualityComparer<T>
{
    private readonly Func<T, T, bool> _equals;
    private readonly Func<T, int> _getHashCode;

    /// <summary>
    /// Initializes a new instance of the <see cref="LambdaComparer{T}"/> class.
    /// </summary>
    /// <param name="equals">The equals.</param>
    /// <param name="getHashCode">The get hash code.</param>
    public LambdaComparer(Func<T, T, bool> equals, Func<T, int>? getHashCode=default)
    {
        _equals = equals;
        // With no getHashCode, obj.GetHashCode is used, which throws for a null obj. equals must
        // then agree with the default hashing, or hashed collections miss items that compare
        // equal.
        _getHashCode = getHashCode!;
    }

    #region IEqualityComparer<T> Members

    /// <inheritdoc />
    public bool Equals(T x, T y) => _equals(x, y);

    /// <inheritdoc />
    public int GetHashCode(T obj) => _getHashCode is null ? obj.GetHashCode() : _getHashCode(obj);

    #endregion
}
