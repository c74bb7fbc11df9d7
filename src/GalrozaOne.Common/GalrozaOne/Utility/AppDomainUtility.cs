using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Utility;

public static class AppDomainUtility
{

    public static void CheckObfuscation(this AppDomain appDomain)
    {
    }
    public static void CheckObfuscation(this Assembly assembly)
    {
    }
    public static void CheckConfuserEx(this AppDomain appDomain)
    {
        // Each call adds another subscription to the event.
        appDomain.AssemblyResolve += OnAssemblyResolve;
    }

    private static bool IsObfuscatedAssemblyName(AssemblyName assemblyName)
    {
        // Version compares by value; a name with no version has a null Version and never matches.
        if (assemblyName.Version == new Version(0, 0, 0, 0))
        {
            return assemblyName.Name.All(char.IsLetter);
        }

        return false;
    }

    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        if (IsObfuscatedAssemblyName(new AssemblyName(args.Name)))
        {
            return args.RequestingAssembly;
        }

        return null;
    }
    public static IEnumerable<Assembly> GetLoadableAssemblies(this AppDomain appDomain)
    {
        return appDomain.GetAssemblies().Where(AssemblyUtility.IsLoadable);
    }
}
