/*
 * Wraps the "error" object of a JSON error body; Error stays null when that key is absent.
 */
using System;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models
{
    [Serializable]
    public class NotFoundResponse
    {
        private Error _error;

        [JsonProperty("error")]
        public Error Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
