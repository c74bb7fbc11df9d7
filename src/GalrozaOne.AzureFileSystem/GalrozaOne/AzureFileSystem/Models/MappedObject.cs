using GalrozaOne.Collections;
using GalrozaOne.IO;
using GalrozaOne.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Raw object
    /// </summary>
    public partial class MappedObject : JObject
    {
        /// <summary>
        /// Gets or sets whole dictionary
        /// </summary>
        public IDictionary<string, JToken> Dictionary
        {
            // The object itself is its own dictionary, so reads and writes go straight to the JSON
            // properties.
            get => this;
            set
            {
                // A null value clears every property; otherwise the given entries are set, keeping
                // keys absent from the value.
                if (value == null)
                    Dictionary.Clear();
                else
                    Dictionary.SetRange(value);
                ReadMappedProperties();
            }
        }

        /// <summary>
        /// Literal description
        /// </summary>
        public string Literal
        {
            get
            {
                // Never null here since the getter returns this, so the literal is always
                // serialized JSON.
                if (Dictionary == null)
                    return null;
                return JsonConvert.SerializeObject(Dictionary);
            }
            set
            {
                // Assigning a literal merges its properties into the existing ones instead of
                // replacing the whole object.
                if (value == null)
                    Dictionary = null;
                else
                    Dictionary = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(value);

            }
        }

        /// <summary>
        /// Creates an object from a dictionary
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public static MappedObject FromDictionary(IDictionary<string, JToken> dictionary)
        {
            var mappedObject = new MappedObject();
            // Later duplicate keys overwrite earlier ones; a null dictionary throws.
            foreach (var keyValue in dictionary)
                mappedObject.Dictionary[keyValue.Key] = keyValue.Value;
            return mappedObject;
        }

        /// <summary>
        /// Retrieves stream out of stream object
        /// </summary>
        public Stream ToStream()
            => new MemoryStream(Encoding.UTF8.GetBytes(Literal));

        /// <summary>
        /// Reads object from stream
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void FromStream(Stream stream)
        {
            // The reader detects the encoding from a byte order mark, defaulting to UTF-8, and the
            // stream is retained so disposing the reader does not close it.
            using (var reader = new StreamReader(stream.Retain(), true))
                Literal = reader.ReadToEnd();
        }

        /// <summary>
        /// Gets a property
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        public TProperty GetProperty<TProperty>(string propertyName) => (TProperty)GetProperty(propertyName, typeof(TProperty));

        /// <summary>
        /// Gets a property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyType">Type of the property.</param>
        public object GetProperty(string propertyName, Type propertyType)
        {
            // A missing property yields the default of the requested type, for example zero for
            // int or null for string.
            if (Dictionary != null)
                if (Dictionary.TryGetValue(propertyName, out var result))
                    return JTokenExtensions.ToObjectOfType(result, propertyType);
            return propertyType.Default();
        }

        /// <summary>
        /// Sets or removes (null value) a property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="property">The property value.</param>
        public void SetProperty(string propertyName, object property)
        {
            // Never true, since the dictionary is the object itself.
            if (Dictionary == null)
                return;
            // Setting null removes the property rather than storing a JSON null.
            if (property == null)
                Dictionary.Remove(propertyName);
            else
                Dictionary[propertyName] = JToken.FromObject(property);
        }

        /// <summary>
        /// Updates a property
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="func">The function to change the value.</param>
        public void UpdateProperty<TProperty>(string propertyName, Func<TProperty, TProperty> func)
        {
            // The function receives the type default when the property is absent, and a null
            // result removes the property.
            var value = GetProperty<TProperty>(propertyName);
            value = func(value);
            SetProperty(propertyName, value);
        }

        /// <summary>
        /// Creates an object and reads string inside
        /// </summary>
        /// <typeparam name="TMappedObject">The type of the mapped object.</typeparam>
        /// <param name="literalResult">The literal result.</param>
        public static TMappedObject Create<TMappedObject>(string literalResult)
        {
            // The type must derive from MappedObject and have a public parameterless constructor,
            // or the cast or creation throws.
            var mappedObject = (MappedObject)Activator.CreateInstance(typeof(TMappedObject));
            mappedObject.Literal = literalResult;
            return (TMappedObject)(object)mappedObject;
        }

        /// <summary>
        /// Creates an object and reads dictionary inside
        /// </summary>
        /// <typeparam name="TMappedObject">The type of the mapped object.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        public static TMappedObject Create<TMappedObject>(IDictionary<string, JToken> dictionary)
            => (TMappedObject)(object)Create(dictionary, typeof(TMappedObject));

        /// <summary>
        /// Creates an object and reads dictionary inside
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="mappedObjectType">Type of the mapped object.</param>
        public static MappedObject Create(IDictionary<string, JToken> dictionary, Type mappedObjectType)
        {
            // A null dictionary produces an empty object because the setter clears it.
            var mappedObject = (MappedObject)Activator.CreateInstance(mappedObjectType);
            mappedObject.Dictionary = dictionary;
            return mappedObject;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MappedObject other)
        {
            // Equality compares all keys and values; the runtime type of the two objects is not
            // compared.
            return other != null && DictionaryComparer.Default.Equals(Dictionary, other.Dictionary, JToken.EqualityComparer);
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
        public override int GetHashCode() =>
            Dictionary.Aggregate(0, (hash, property) => hash ^ property.Key.GetHashCode());

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <param name="containerName">Name of the container.</param>
        public JObject GetContainer(string containerName)
        {
            // Wraps this object under the given name, for example name "folder" gives {"folder":
            // {...}}.
            var container = new JObject();
            container[containerName] = this;
            return container;
        }

    }
}
