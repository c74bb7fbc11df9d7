/*
 * Collects legacy extended properties into a list serialized as "singleValueExtendedProperties".
 * Add appends one and returns the same instance so calls chain, e.g. new
 * SingleValueExtendedProperty().Add(a).Add(b) yields two entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    public class SingleValueExtendedProperty
    {
        [JsonProperty("singleValueExtendedProperties")]
        public List<SingleValueLegacyExtendedProperty> SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>();

        public SingleValueExtendedProperty Add(SingleValueLegacyExtendedProperty singleValueLegacyExtendedProperty)
        {
            SingleValueExtendedProperties.Add(singleValueLegacyExtendedProperty);
            return this;
        }
    }
}
