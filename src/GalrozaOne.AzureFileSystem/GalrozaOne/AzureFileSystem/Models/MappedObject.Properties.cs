using GalrozaOne.MrAdvice.Advice;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Properties carrying a property advice (<see cref="MappedPropertyAttribute"/>) are kept with the JSON store:
    /// their advice reads them when the store is set, and writes them back before the object is written out.
    /// </summary>
    public partial class MappedObject
    {
        private static readonly ConcurrentDictionary<Type, (PropertyInfo Property, IPropertyAdvice Advice)[]> mappedProperties = new();

        private static (PropertyInfo Property, IPropertyAdvice Advice)[] GetMappedProperties(Type type)
            => mappedProperties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .SelectMany(p => p.GetCustomAttributes(true).OfType<IPropertyAdvice>().Take(1).Select(a => (p, a)))
                .ToArray());

        /// <summary>
        /// Reads each mapped property from the store through its advice.
        /// </summary>
        private void ReadMappedProperties()
        {
            foreach (var (property, advice) in GetMappedProperties(GetType()))
            {
                var context = new PropertyAdviceContext(this, property, true, null);
                advice.Advise(context);
                property.SetValue(this, context.ReturnValue);
            }
        }

        /// <summary>
        /// Writes each mapped property that differs from the store through its advice.
        /// </summary>
        private void WriteMappedProperties()
        {
            foreach (var (property, advice) in GetMappedProperties(GetType()))
            {
                var value = property.GetValue(this);
                var getContext = new PropertyAdviceContext(this, property, true, null);
                advice.Advise(getContext);
                if (Equals(value, getContext.ReturnValue))
                    continue;
                advice.Advise(new PropertyAdviceContext(this, property, false, value));
            }
        }

        /// <inheritdoc />
        public override void WriteTo(JsonWriter writer, params JsonConverter[] converters)
        {
            WriteMappedProperties();
            base.WriteTo(writer, converters);
        }
    }
}
