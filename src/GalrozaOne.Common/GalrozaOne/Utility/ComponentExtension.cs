/*
 * Builds a ComponentKey that pairs a component's name with the name of its component type.
 */
using GalrozaOne.IO.FS9.Component;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Extension methods for components
    /// </summary>
    public static class ComponentExtension
    {
        public static ComponentKey ToComponentKey(this Component component)
        {
            return new ComponentKey(component.Name, component.ComponentType.Name);
        }
    }
}
