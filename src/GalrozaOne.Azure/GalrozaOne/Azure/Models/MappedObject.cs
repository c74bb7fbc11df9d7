using GalrozaOne.Collections;
using GalrozaOne.IO;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// Mapped Storage Entity
    /// </summary>
    /// <seealso cref="JObject" />
    public class MappedObject : JObject
    {
        /// <summary>
        /// Gets or sets the dictionary.
        /// </summary>
        /// <value>
        /// The dictionary.
        /// </value>
        public IDictionary<string, JToken> Dictionary
        {
            // The getter returns this instance itself, so writes through Dictionary change this
            // record's own properties.
            get => this;
            set
            {
                // A null value empties the record in place instead of replacing it.
                if (value == null)
                    Dictionary.Clear();
                else
                    Dictionary.SetRange(value);
            }
        }
        /// <summary>
        /// Gets or sets the literal.
        /// </summary>
        /// <value>
        /// The literal.
        /// </value>
        public string Literal
        {
            get => Dictionary == null ? null : JsonConvert.SerializeObject(Dictionary);
            set
            {
                // A null literal clears every property, in the same way as assigning a null
                // Dictionary.
                if (value == null)
                    Dictionary = null;
                else
                    Dictionary = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(value);
            }
        }

        /// <summary>
        /// Creates from a <see cref="IDictionary"/>.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns></returns>
        public static MappedObject FromDictionary(IDictionary<string, JToken> dictionary)
        {
            var mappedObject = new MappedObject();
            // A null dictionary throws here, and each entry is copied in under its own name.
            foreach (var o in dictionary)
                mappedObject.Dictionary[o.Key] = o.Value;
            return mappedObject;
        }

        /// <summary>
        /// Converts to Stream.
        /// </summary>
        /// <returns></returns>
        public Stream ToStream()
        {
            var encoding = Encoding.UTF8;
            // GetBytes writes no byte order mark, and FromStream reads the result back as UTF-8.
            return new MemoryStream(encoding.GetBytes(Literal));
        }
        /// <summary>
        /// Creates from a Stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void FromStream(Stream stream)
        {
            // Passing true lets a byte order mark choose the encoding, with UTF-8 used otherwise.
            using (var streamReader = new StreamReader(stream.Retain(), true))
            {
                var content = streamReader.ReadToEnd();
                if (content == null)
                    return;
                Literal = content;
            }
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public TProperty GetProperty<TProperty>(string propertyName) => (TProperty)GetProperty(propertyName, typeof(TProperty));

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyType">The property type.</param>
        /// <returns></returns>
        public object GetProperty(string propertyName, Type propertyType)
        {
            if (Dictionary != null)
                if (Dictionary.TryGetValue(propertyName, out var jToken))
                    return TypedJsonExtensions.ToTyped(jToken, propertyType);
            return propertyType.Default();
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="property">The property.</param>
        public void SetProperty(string propertyName, object property)
        {
            if (Dictionary == null)
                return;
            if (property == null)
            {
                // Null removes the name, so a later read gets the fallback value rather than a
                // JSON null token.
                Dictionary.Remove(propertyName);
                return;
            }
            Dictionary[propertyName] = JToken.FromObject(property);
        }

        /// <summary>
        /// Updates the property.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="func">The function.</param>
        public void UpdateProperty<TProperty>(string propertyName, Func<TProperty, TProperty> func)
        {
            // A missing name hands the fallback value to func, and a null result removes the
            // property.
            var property = GetProperty<TProperty>(propertyName);
            property = func(property);
            SetProperty(propertyName, property);
        }

        /// <summary>
        /// Creates a <see cref="MappedObject" /> from a literal.
        /// </summary>
        /// <typeparam name="TMappedObject">The type of the mapped object.</typeparam>
        /// <param name="literalResult">The literal result.</param>
        /// <returns></returns>
        public static TMappedObject Create<TMappedObject>(string literalResult)
        {
            // TMappedObject must derive from MappedObject and have a public parameterless
            // constructor, or creation or the cast throws.
            var mappedObject = (MappedObject)Activator.CreateInstance(typeof(TMappedObject));
            mappedObject.Literal = literalResult;
            // The cast goes through object because TMappedObject has no type constraint.
            return (TMappedObject)(object)mappedObject;
        }

        /// <summary>
        /// Creates a <see cref="MappedObject" /> from a dictionary.
        /// </summary>
        /// <typeparam name="TMappedObject">The type of the mapped object.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns></returns>
        public static TMappedObject Create<TMappedObject>(IDictionary<string, JToken> dictionary) => (TMappedObject)(object)Create(dictionary, typeof(TMappedObject));

        /// <summary>
        /// Creates a <see cref="MappedObject" /> from a dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="mappedObjectType">Type of the mapped object.</param>
        /// <returns></returns>
        public static MappedObject Create(IDictionary<string, JToken> dictionary, Type mappedObjectType)
        {
            // The same rules apply as for the generic overload, and a null dictionary leaves the
            // new record empty.
            var mappedObject = (MappedObject)Activator.CreateInstance(mappedObjectType);
            mappedObject.Dictionary = dictionary;
            return mappedObject;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(MappedObject other)
        {
            // This compares the reference, which keeps any overloaded == out of the check.
            if ((object)other == null)
                return false;
            // Records are equal when they hold the same names with deeply equal token values.
            return DictionaryComparer.Default.Equals(Dictionary, other.Dictionary, JToken.EqualityComparer);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as MappedObject);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() => Dictionary.Aggregate(0, (o, s) => o ^ s.Key.GetHashCode());

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <param name="containerName">Name of the container.</param>
        /// <returns></returns>
        public JObject GetContainer(string containerName)
        {
            var container = new JObject();
            // The record is wrapped under the given name, so "items" gives {"items": {...this
            // record...}}.
            container[containerName] = this;
            return container;
        }
    }
}
