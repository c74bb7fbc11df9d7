using System.Linq;

namespace GalrozaOne.Utility;

/// <summary>
///     Literal parameter for serialization
/// </summary>
public interface ILiteralParameter
{
    /// <summary>
    ///     Convert to literal parameter
    /// </summary>
    /// <returns></returns>
    string ToLiteralParameter();
}

/// <summary>
///     Literal parameter factory for serialization
/// </summary>
public interface ILiteralParameterFactory
{
    /// <summary>
    ///     Convert from literal parameter
    /// </summary>
    /// <returns></returns>
    static abstract ILiteralParameter FromLiteral(string literal);
}
