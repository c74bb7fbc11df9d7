using System;
using GalrozaOne.Reflection;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// Type of a <see cref="RestMethodParameter"/>
/// </summary>
public enum RestMethodParameterType
{
    /// <summary>
    /// Path part parameter
    /// </summary>
    PathPart,
    /// <summary>
    /// Query parameter
    /// </summary>
    QueryParameter,
    /// <summary>
    /// Body parameter
    /// </summary>
    Body,
    /// <summary>
    /// Special parameter, typically request.
    /// </summary>
    Special,
}
