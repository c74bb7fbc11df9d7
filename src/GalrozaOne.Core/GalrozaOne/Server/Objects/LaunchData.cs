using System.Runtime.Serialization;
using GalrozaOne.Information;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Launch data, when connection is accepted
/// </summary>
[DataContract(Name = "LaunchData")]
public class LaunchData
{
    /// <summary>
    /// Data provided to server during authentication
    /// </summary>
    [DataMember(Name = "UserData")]
    public UserData UserData { get; set; }

    /// <summary>
    /// Gets or sets the channel name and build number.
    /// </summary>
    /// <value>
    /// The channel.
    /// </value>
    [DataMember(Name = "Channel")]
    public ChannelBuild Channel { get; set; }
}
