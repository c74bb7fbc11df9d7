using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;

namespace GalrozaOne.Localization
{
    /// <summary>
    /// Localized strings of a resource class (the generated "Designer" classes: a static <c>ResourceManager</c>
    /// and one static string property a resource), in a chosen culture rather than the current one.
    /// </summary>
    public class LocalizedResource
    {
        private readonly ResourceManager _resourceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedResource"/> class.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        public LocalizedResource(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// Gets the named string in the culture (null when there is none).
        /// </summary>
        public string? GetString(string name, CultureInfo? cultureInfo) => _resourceManager.GetString(name, cultureInfo);

        /// <summary>
        /// Gets the string of the resource property, e.g. <c>() => MyLocales.Hello</c>, in the culture.
        /// </summary>
        /// <param name="resource">The resource property.</param>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The string, or null when the resource has none</returns>
        public static string? GetLocalizedString(Expression<Func<string>> resource, CultureInfo? cultureInfo = null)
        {
            var (resourceManager, name) = GetResource(resource);
            return resourceManager.GetString(name, cultureInfo);
        }

        /// <summary>
        /// Gets the string of the resource property in the first of the cultures that has it.
        /// </summary>
        public static string? GetLocalizedString(Expression<Func<string>> resource, IEnumerable<CultureInfo>? cultureInfos)
        {
            var (resourceManager, name) = GetResource(resource);
            foreach (var cultureInfo in cultureInfos ?? [])
            {
                var value = resourceManager.GetResourceSet(cultureInfo, true, false)?.GetString(name);
                if (value != null)
                    return value;
            }
            return resourceManager.GetString(name, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the string for a count: the resource property names one form ("Error1" or "ErrorN");
        /// "…1" is taken for a count of one and "…N" otherwise, when the resource holds them.
        /// </summary>
        /// <param name="resource">The resource property.</param>
        /// <param name="count">The count.</param>
        /// <param name="cultureInfo">The culture.</param>
        public static string? GetLocalizedCountedString(Expression<Func<string>> resource, long count, CultureInfo? cultureInfo)
        {
            var (resourceManager, name) = GetResource(resource);
            var baseName = name.EndsWith("1", StringComparison.Ordinal) || name.EndsWith("N", StringComparison.Ordinal) ? name[..^1] : name;
            return resourceManager.GetString(baseName + (count == 1 ? "1" : "N"), cultureInfo)
                ?? resourceManager.GetString(name, cultureInfo);
        }

        /// <summary>
        /// Reads a text resource embedded beside the type (its manifest name ending with the name),
        /// the culture's version ("name.fr.html" for "name.html") first, down to the neutral one.
        /// </summary>
        /// <param name="name">The resource file name.</param>
        /// <param name="type">A type of the assembly that holds it.</param>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The text, or null when there is none</returns>
        public static string? GetTextResource(string name, Type type, CultureInfo? cultureInfo)
        {
            var assembly = type.Assembly;
            var resourceNames = assembly.GetManifestResourceNames();
            var extension = Path.GetExtension(name);
            var stem = name[..^extension.Length];
            for (var culture = cultureInfo; culture != null && culture.Name != ""; culture = culture.Parent)
            {
                var text = ReadText(assembly, resourceNames, $"{stem}.{culture.Name}{extension}");
                if (text != null)
                    return text;
            }
            return ReadText(assembly, resourceNames, name);
        }

        private static string? ReadText(Assembly assembly, string[] resourceNames, string name)
        {
            var resourceName = resourceNames.FirstOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
                return null;
            using var stream = assembly.GetManifestResourceStream(resourceName)!;
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Finds the resource manager and the resource name that the property expression names.
        /// </summary>
        private static (ResourceManager ResourceManager, string Name) GetResource(Expression<Func<string>> resource)
        {
            if (resource.Body is not MemberExpression { Member: PropertyInfo property })
                throw new ArgumentException("The expression must name a resource property", nameof(resource));
            var resourceManagerProperty = property.DeclaringType!.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new ArgumentException($"{property.DeclaringType} has no ResourceManager", nameof(resource));
            return ((ResourceManager)resourceManagerProperty.GetValue(null)!, property.Name);
        }
    }
}
