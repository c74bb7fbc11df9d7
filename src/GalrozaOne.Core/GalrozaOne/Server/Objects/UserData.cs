/*
 * Mutable data-contract container that pairs an account name with its credential and an optional
 * host; Host may be null, as its CanBeNull annotation marks.
 */
using GalrozaOne.Core.Objects.Security;
using JetBrains.Annotations;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Security.Cryptography.Asymmetric;

namespace GalrozaOne.Server.Objects;

[DataContract(Name = "UserData")]
public class UserData
{
    [DataMember(Name = "AccountName")]
    public AccountName AccountName { get; set; }
    [DataMember(Name = "Credential")]
    public AccountCredential Credential { get; set; }
    [DataMember(Name = "Host"), CanBeNull]
    public string Host { get; set; }
}
