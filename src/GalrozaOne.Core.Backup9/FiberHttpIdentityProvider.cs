/*
 * Exposes the current account, a localhost flag and session data as per-fiber ambient state. The
 * account goes through AccountContext, while the other two values sit in FiberContext under fixed
 * string keys.
 */
using GalrozaOne.Core.Net.Http.Security;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Threading;
using System.Collections.Generic;

internal sealed class FiberHttpIdentityProvider : IHttpIdentityProvider
{
	public CoreAccount CoreAccount
	{
		get
		{
			return AccountContext.GetCurrentAccount();
		}
		set
		{
			AccountContext.SetCurrentAccount(value);
		}
	}

	public bool Localhost
	{
		get
		{
			object data = FiberContext.GetData("HttpIdentityProvider.Localhost");
			// A flag that was never set reads back as null and so yields false.
			return data != null && (bool)data;
		}
		set
		{
			FiberContext.SetData("HttpIdentityProvider.Localhost", value);
		}
	}

	public IDictionary<string, object> SessionData
	{
		get
		{
			return (IDictionary<string, object>)FiberContext.GetData("HttpIdentityProvider.SessionData");
		}
		set
		{
			FiberContext.SetData("HttpIdentityProvider.SessionData", value);
		}
	}
}
