/*
 * Empty Type extension whose calls are dropped outside DEBUG builds.
 */
using System;
using System.Diagnostics;

internal static class DebugHooks
{
    [Conditional("DEBUG")]
    public static void ObserveType(this Type type)
    {
    }
}
