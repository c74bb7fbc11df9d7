/*
 * Reads API metadata from types through reflection, taking descriptions from a
 * DescriptionAttribute and falling back to the entitlement name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using GalrozaOne.Annotations;

namespace GalrozaOne.Core.Utility
{
    public static class TypeExtension
    {
        public static string GetApiRole(this Type type)
        {
            var apiEntitlement = type.GetCustomAttribute<ApiEntitlementAttribute>();
            return apiEntitlement == null ? null : apiEntitlement.Name;
        }

        public static string GetApiDescription(this Type type)
        {
            var description = type.GetCustomAttribute<DescriptionAttribute>()?.Description;
            // With no DescriptionAttribute the entitlement name is used instead; with neither
            // attribute present, the result is null.
            return description ?? (type.GetApiRole());
        }

    }
}
