using Newtonsoft.Json.Linq;
using System.Linq;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// Mapped object with a value collection.
    /// </summary>
    public class ValueMappedObject<TValue> : MappedObject
    {
        /// <summary>
        /// Throws when the "value" key is absent, and InvalidCastException when its token is not a
        /// JSON array.
        /// </summary>
        private JArray GetJValue()
            => (JArray)Dictionary["value"];

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public System.Collections.Generic.ICollection<TValue> Value
            => GetValue();

        /// <summary>
        /// Each read builds a new array, so changes to the returned collection never reach the
        /// underlying JSON.
        /// </summary>
        private TValue[] GetValue()
            => GetJValue().Select(t => t.ToObject<TValue>()).ToArray();
    }
}
