using System.Reflection;
using System.Resources;

namespace GalrozaOne.Localization
{
    /// <summary>
    /// Resources read in a chosen culture
    /// </summary>
    public static class CultureScope
    {
        /// <summary>
        /// Gets the localized resource of a resource class (a generated "Designer" class with a static <c>ResourceManager</c>).
        /// </summary>
        /// <typeparam name="TResource">The resource class.</typeparam>
        public static LocalizedResource LocalizedResource<TResource>()
        {
            var resourceManager = typeof(TResource).GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as ResourceManager
                ?? new ResourceManager(typeof(TResource));
            return new LocalizedResource(resourceManager);
        }
    }
}
