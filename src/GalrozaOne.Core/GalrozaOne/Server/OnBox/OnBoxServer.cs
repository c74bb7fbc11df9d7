/*
 * Describes an OnBox server as exchanged in JSON. String-backed properties convert the root
 * account and client endpoint to and from their typed forms, and Quality gives a score for
 * ranking. Address is excluded from JSON, so it has to be set separately before Quality is read.
 */
using System.Collections.Immutable;
using System.Net;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Net.Utility;

namespace GalrozaOne.Server.OnBox;

/// <summary>
/// OnBox Server
/// </summary>
[DataContract(Name = "OnBoxServer")]
public record OnBoxServer
{
    [JsonIgnore]
    public IPAddress Address { get; init; }

    [DataMember(Name = "Port"), JsonPropertyName("Port")]
    public int Port { get; init; }

    [DataMember(Name = "ID"), JsonPropertyName("ID")]
    public byte[] ID { get; init; }

    [DataMember(Name = "Name", EmitDefaultValue = false), JsonPropertyName("Name")]
    public string Name { get; init; }

    [DataMember(Name = "RootAccount", EmitDefaultValue = false), JsonPropertyName("RootAccount")]
    public string SerializableRootAccount
    {
        get => RootAccount?.ToLiteralParameter();
        init => RootAccount = AccountName.FromQualified(value);
    }

    [JsonIgnore]
    public AccountName? RootAccount { get; init; }

    [DataMember(Name = "ClientEndPoint", EmitDefaultValue = false), JsonPropertyName("ClientEndPoint")]
    public string? SerializableClientEndPoint
    {
        get => ClientEndPoint?.ToString();
        // An endpoint string that fails to parse becomes null instead of throwing.
        init => ClientEndPoint = value != null && IPEndPoint.TryParse(value, out var endPoint) ? endPoint : null;
    }

    [JsonIgnore]
    public IPEndPoint? ClientEndPoint { get; init; }

    [JsonIgnore]
    public long Quality
    {
        get
        {
            var clientAddress = ClientEndPoint?.Address;

            // Priority A
            if (clientAddress != null && clientAddress.AddressFamily == Address.AddressFamily)
            {
                return IPAddressUtility.GetRawDistance(clientAddress, Address);
            }

            // Priority B
            var addrType = Name == null ? 1L << 61 : 1L << 60;
            var id = new byte[4];
            Address.TryWriteBytes(id, out var _);
            return addrType + BitConverter.ToUInt32(id);
        }
    }
}
