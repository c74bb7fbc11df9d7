/*
 * Serializable record of an authentication session: account, domain and session ID are fixed at
 * construction, plus a settable flag marking it as authenticated.
 */
using System.Runtime.Serialization;

namespace GalrozaOne.Http.Security;

[DataContract(Name="AuthenticationChallenge")]
public class AuthenticationChallenge
{
	[DataMember]
	public readonly string? Account;
	[DataMember]
	public readonly string? Domain;
	[DataMember]
	public readonly string ID;
	[DataMember]
	public bool Authenticated;

	public AuthenticationChallenge(string? account, string id, string? domain)
	{
		Account = account;
		Domain = domain;
		ID = id;
	}
}
