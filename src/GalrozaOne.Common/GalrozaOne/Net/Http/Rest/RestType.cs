namespace GalrozaOne.Net.Http.Rest
{
    using System;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// Utilities on .NET types
    /// </summary>
    public static class RestType
    {
        /// <summary>
        /// Determines whether specified type is a <see cref="Task"/> with result.
        /// </summary>
        /// <param name="fullType">The full type.</param>
        /// <returns>
        ///   <c>true</c> if full type is task; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTask(Type fullType)
        {
            return IsTask(fullType, out _);
        }

        /// <summary>
        /// Determines whether specified type is a <see cref="Task" /> with result.
        /// </summary>
        /// <param name="fullType">The full type.</param>
        /// <param name="loadType">Type of the real type</param>
        /// <returns>
        ///   <c>true</c> if full type is task; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTask(Type fullType, out Type loadType)
        {
            // Task<T> is tested before Task, because Task<T> also derives from Task and would
            // otherwise report void.
            if (fullType.IsGenericType && typeof(Task<>).IsAssignableFrom(fullType.GetGenericTypeDefinition()))
            {
                // For Task<int> the load type is int.
                loadType = fullType.GetGenericArguments()[0];
                return true;
            }
            if (typeof(Task).IsAssignableFrom(fullType))
            {
                // A non-generic Task carries no result, so the load type is void.
                loadType = typeof(void);
                return true;
            }
            // For a non-task type the load type is the type itself, so GetLoadType(typeof(string))
            // gives string.
            loadType = fullType;
            return false;
        }

        /// <summary>
        /// Gets the load type - if full type is <see cref="Task"/>, actual return type.
        /// </summary>
        /// <param name="fullType">The full type.</param>
        /// <returns></returns>
        public static Type GetLoadType(Type fullType)
        {
            // The boolean result is ignored; only the out value is wanted, and it is set on every
            // path.
            IsTask(fullType, out var loadType);
            return loadType;
        }
    }
}
