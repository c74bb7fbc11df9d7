using System;
using System.Reflection;

namespace GalrozaOne.Annotations
{
    /// <summary>
    /// Defines the minimum API version required to call a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ApiLevelAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the minimum version.
        /// </summary>
        public string MinimumVersion { get; set; }

        /// <summary>
        /// Tells whether the method can be called with the current API version.
        /// </summary>
        public static bool Handle(MethodInfo methodInfo, Version currentApiVersion)
        {
            // A null current version, or a method with no minimum, places no restriction.
            if (currentApiVersion is null)
                return true;
            var apiLevel = methodInfo.GetCustomAttribute<ApiLevelAttribute>();
            if (apiLevel?.MinimumVersion == null)
                return true;
            // An unparsable minimum leaves minimumVersion null; any version compares greater than
            // null, so the call is allowed.
            Version.TryParse(apiLevel.MinimumVersion, out var minimumVersion);
            return currentApiVersion >= minimumVersion;
        }
    }
}
