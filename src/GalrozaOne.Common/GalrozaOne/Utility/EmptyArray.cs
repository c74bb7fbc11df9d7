using System;

namespace GalrozaOne.Utility;

/// <summary>
/// The empty array of a type.
/// </summary>
public static class EmptyArray<TItem>
{
    public static readonly TItem[] Value = Array.Empty<TItem>();
}
