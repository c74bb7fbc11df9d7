/*
 * Reads API entitlement attributes from a method and its declaring type, and derives the distinct
 * role names from them.
 */
using GalrozaOne.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Core.Utility;

public static class MethodExtensions
{
    public static IEnumerable<ApiEntitlementAttribute> GetApiEntitlements(this MethodBase method)
    {
        return method.GetCustomAttributes<ApiEntitlementAttribute>()
            .Concat(method.DeclaringType.GetCustomAttributes<ApiEntitlementAttribute>());
    }

    /// <summary>
    /// Names found on both the method and its type are collapsed, so each role appears once.
    /// </summary>
    public static IEnumerable<string> GetApiRoles(this MethodBase method)
    {
        return method.GetApiEntitlements().Select(e => e.Name).Distinct();
    }
}
