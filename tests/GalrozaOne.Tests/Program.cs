using System.Reflection;

namespace GalrozaOne.Tests;

/// <summary>
/// The entry point of the test assembly, in place of the test SDK's empty one: <c>dotnet GalrozaOne.Tests.dll
/// Namespace.Class.Method</c> runs that static method of a test in a process of its own, for code that must not be
/// loaded into the test run (a platform module registers its factory in every factory made after it is loaded).
/// </summary>
internal static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length == 0)
            return;
        var split = args[0].LastIndexOf('.');
        typeof(Program).Assembly.GetType(args[0][..split], true)!
            .GetMethod(args[0][(split + 1)..], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .Invoke(null, null);
    }
}
