/*
 * Filters a module sequence down to the modules implementing a given module interface, passing a
 * null sequence through as null.
 */
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Http;

static class HttpModuleExtensions
{
    public static IEnumerable<TInterface> GetModules<TInterface>(this IEnumerable<IHttpModule> modules)
        where TInterface : IHttpModule
    {
        if (modules == null)
            return null;
        return modules.OfType<TInterface>();
    }
}
