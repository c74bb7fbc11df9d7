/*
 * Deserialization model for an error body, exposing its "error" object as Error.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

[Serializable]
public class NotFoundResponse
{
    private Error error;

    [JsonProperty("error")]
    public Error Error { get => error; set => error = value; }
}
