/*
 * Data contract that carries an account name and its RSA public key text, serialized as Account
 * and IdRsaPub.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Server.Data;

[DataContract]
public class SshHostKeys
{
    [Description("The account used to connect")]
    [DataMember(Name = "Account")]
    public string Account { get; set; }

    [Description("The RSA public key")]
    [DataMember(Name = "IdRsaPub")]
    public string IdRsaPub { get; set; }
}
