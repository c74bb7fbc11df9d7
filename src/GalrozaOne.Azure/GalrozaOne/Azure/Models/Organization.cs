/*
 * Carries an organization's display name, read from or written to the JSON key "displayName" by
 * Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    [Serializable]
    public class Organization
    {
        private string _displayName;

        [JsonProperty("displayName")]
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
    }
}
