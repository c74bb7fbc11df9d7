using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalrozaOne.Annotations;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Assembly extensions.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Determines whether an assembly can be loaded.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns><c>true</c> if the assembly can be loaded; otherwise, <c>false</c></returns>
        public static bool IsLoadable(this Assembly assembly)
        {
            // Only the first module's types are loaded; any module after the first is not checked.
            try
            {
                // loading the types fails with the exceptions below
                if (assembly.Modules.First().GetTypes() != null)
                    return true;
            }
            catch (ReflectionTypeLoadException)
            {
            }
            catch (FileLoadException)
            {
            }
            catch (FileNotFoundException)
            {
            }

            // Reached when type loading throws one of the three caught exceptions; other exception
            // types still propagate to the caller.
            return false;
        }

        /// <summary>
        /// Gets all types safely.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static IEnumerable<Type> GetSafeTypes(this Assembly assembly)
        {
            // A type load, file load or missing-file failure gives an empty sequence instead of an
            // exception, so one broken assembly does not stop a scan.
            try
            {
                // On ReflectionTypeLoadException the partly loaded types are discarded, so the
                // whole assembly yields nothing.
                var types = assembly.GetTypes();
                // this code prevents "unused" warning
                if (types != null)
                    return types;
            }
            catch (ReflectionTypeLoadException)
            {
            }
            catch (FileLoadException)
            {
            }
            catch (FileNotFoundException)
            {
            }

            return Type.EmptyTypes;
        }

        /// <summary>
        /// Gets all types.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static IEnumerable<Type> GetAllTypes(this Assembly assembly)
        {
            // Nested types are added, so an API type declared inside another type is still found.
            return assembly.GetSafeTypes().SelectMany(t => TypeUtility.GetSelfAndNested(t));
        }

        /// <summary>
        /// Gets all types that are API related (marked with <see cref="ApiEntitlementAttribute"/>).
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        public static IEnumerable<Type> GetApiTypes(this Assembly assembly)
        {
            // Inherited attributes count, because the lookup passes true for inheritance.
            return assembly.GetAllTypes().Where(a => a.GetCustomAttribute<ApiEntitlementAttribute>(true) != null);
        }
    }
}
