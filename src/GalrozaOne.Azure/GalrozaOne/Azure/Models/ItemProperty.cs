/*
 * Carries a name and a conflict behavior, serialized under "name" and
 * "@microsoft.graph.conflictBehavior".
 */
using Newtonsoft.Json;
using System;

namespace GalrozaOne.Azure.Models;

[Serializable]
public class ItemProperty
{
    [JsonProperty("@microsoft.graph.conflictBehavior")]
    public ConflictBehavior ConflictBehavior { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}
