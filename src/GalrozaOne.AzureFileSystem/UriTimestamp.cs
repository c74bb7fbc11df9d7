using System;

/// <summary>
/// Url cache
/// </summary>
internal sealed class UriTimestamp
{
	/// <summary>
	/// The URL
	/// </summary>
	public readonly Uri Uri;

	/// <summary>
	/// The expiration
	/// </summary>
	public readonly DateTime Expiration;

	/// <summary>
	/// Initializes a new instance of the <see cref="UriTimestamp"/> class.
	/// </summary>
	/// <param name="url"></param>
	/// <param name="expiration"></param>
	public UriTimestamp(Uri url, DateTime expiration)
	{
		// The timestamp is an expiration, so the cached URL holds until this moment passes.
		Uri = url;
		Expiration = expiration;
	}
}
