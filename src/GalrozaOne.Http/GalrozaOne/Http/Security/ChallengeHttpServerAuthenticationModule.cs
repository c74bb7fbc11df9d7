using System;
using GalrozaOne.Http.Cache;

namespace GalrozaOne.Http.Security;

public abstract class ChallengeHttpServerAuthenticationModule<TAuthenticationChallenge> : HttpServerAuthenticationModule
	where TAuthenticationChallenge : AuthenticationChallenge
{
	/// <summary>
	/// The interval between two cleanup. Actually any <see cref="Sessions"/> call will check for too old sessions. 
	/// </summary>
	private readonly TimeSpan _sessionCleanupInterval = TimeSpan.FromMinutes(3);

	private ICache<TAuthenticationChallenge>? _challenges;
	private TimeSpan _sessionTimeout = TimeSpan.FromMinutes(60);
	private readonly bool _cleanupCache;

	protected abstract string SessionsID { get; }
	protected abstract string SessionsPath { get; }

	protected abstract TAuthenticationChallenge CreateAuthenticationChallenge(string account, string sessionID,
		string? domain
	);

	protected ChallengeHttpServerAuthenticationModule(bool cleanupCache, params string[] extraAuthorizationHeaderTags)
		: base(extraAuthorizationHeaderTags)
	{
		_cleanupCache = cleanupCache;
	}

	protected ICache<TAuthenticationChallenge> Sessions
	{
		get
		{
			// Built lazily on first use, so a SessionLifeTime set before any access takes effect
			// without building a cache twice.
			return _challenges ?? (_challenges = CreateSessions());
		}
	}

	/// <summary>
	/// Gets the sessions count.
	/// </summary>
	/// <value>
	/// The sessions count.
	/// </value>
	public int SessionsCount
		=> Sessions.Count;

	/// <summary>
	/// Gets or sets the session life time.
	/// </summary>
	/// <value>
	/// The session life time.
	/// </value>
	public TimeSpan SessionLifeTime
	{
		get { return _sessionTimeout; }
		set
		{
			_sessionTimeout = value;
			// Changing the lifetime drops the current cache so the next Sessions access rebuilds
			// both layers with the new timeout.
			_challenges?.Dispose();
			_challenges = null;
		}
	}

	private ICache<TAuthenticationChallenge> CreateSessions()
	{
		var ttl = _sessionCleanupInterval;
		// The in-memory layer never keeps entries longer than the session lifetime: with the
		// default 3-minute interval and a 1-minute lifetime, the memory TTL becomes 1 minute.
		if (ttl > SessionLifeTime)
			ttl = SessionLifeTime;
		return new ChainedCache<TAuthenticationChallenge>(
			new ExpiringCache<TAuthenticationChallenge>(ttl),
			new DiskCache<TAuthenticationChallenge>(SessionsID, SessionLifeTime, _cleanupCache, SessionsPath)
		);
	}

	protected (string Account, string Domain) GetAuthenticatedSessionAccountAndDomain(
		TAuthenticationChallenge authenticationChallenge
	)
	{
		// if the session has authenticated it, save it
		if (!authenticationChallenge.Authenticated)
		{
			// Written back only on the first transition, so later authenticated requests do not
			// rewrite the cache entry.
			authenticationChallenge.Authenticated = true;
			Sessions[authenticationChallenge.ID] = authenticationChallenge;
		}
		return (authenticationChallenge.Account, authenticationChallenge.Domain);
	}

	protected TAuthenticationChallenge? GetOrCreateAuthenticationChallenge(string? account, string? sessionID,
		string? domain
	)
	{
		// Without a session ID there is nothing to key the cache on, so no challenge is looked up
		// or created.
		if (StringExtensions.IsEmpty(sessionID))
			return default;
		var session = Sessions[sessionID];
		// if we have the session, let's get account and domain from it
		if (session != null)
			return session;
		// no session? exit
		if (account == null)
			return default;
		// A new challenge is created only when an account is supplied; an unknown session ID alone
		// yields null.
		session = CreateAuthenticationChallenge(account, sessionID, domain);
		Sessions[sessionID] = session;
		return session;
	}
}
