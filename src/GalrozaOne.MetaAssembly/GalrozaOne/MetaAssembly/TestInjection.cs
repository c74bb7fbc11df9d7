using System;
using System.Reflection;

namespace GalrozaOne.MetaAssembly
{
    /// <summary>
    /// Contains ways to test <see cref="GalrozaOne.MetaAssembly"/>.
    /// </summary>
    public static class TestInjection
    {
        /// <summary>
        /// Injects the dependency.
        /// </summary>
        /// <typeparam name="TDependency">The type of the dependency.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="dependency">The dependency.</param>
        public static void Inject<TDependency>(object instance, TDependency dependency)
        {
            // The property name comes from the type name, for example ILogger gives Logger and
            // MockLogger gives Logger.
            var dependencyName = typeof(TDependency).Name;
            if (typeof(TDependency).IsInterface)
            {
                if (dependencyName.Length >= 2 && dependencyName.StartsWith("I") && char.IsUpper(dependencyName[1]))
                    dependencyName = dependencyName.Substring(1);
            }
            // This check runs on any type, not only interfaces.
            if (dependencyName.StartsWith("Mock"))
                dependencyName = dependencyName.Substring(4);

            // The lookup includes non-public members but only instance properties.
            var property = instance.GetType().GetProperty(dependencyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null)
                throw new Exception("misconception");
            // Apparently, TypeMock does not consider property setter as protected.
            property.GetSetMethod(true).Invoke(instance, new object[] { dependency });
        }
    }
}
