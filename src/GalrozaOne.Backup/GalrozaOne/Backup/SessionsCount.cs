/*
 * Holds the numbers of current backup and restore sessions returned by the agent API.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Backup;

[DataContract(Name = "SessionsCount")]
public class SessionsCount
{
    [DataMember(Name = "BackupsCount")]
    public int BackupsCount { get; set; }

    /// <summary>
    /// The serialized name is RestoresCount, but the property is named RestoreCount.
    /// </summary>
    [DataMember(Name = "RestoresCount")]
    public int RestoreCount { get; set; }
}
