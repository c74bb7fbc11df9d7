/*
 * Holds a cache entry's payload, metadata status and optional expiry in plain fields with no
 * locking; expiry is checked against the current local time each time HasExpired is read.
 */
using System;
using GalrozaOne.Cache;
using GalrozaOne.Utility;

internal sealed class ExpiringCacheEntry : IExpiringCacheEntry
{
    private DateTimeOffset? _expiration;
    private ImplementationStatus _metadata;
    private object? _value;

    public DateTimeOffset? GetExpiry() => _expiration;

    public void SetExpiry(DateTimeOffset? value) => _expiration = value;

    public bool? HasExpired => DateTimeOffsetUtility.IsExpired(GetExpiry(), DateTimeOffset.Now);

    public ImplementationStatus GetMetadata() => _metadata;

    public void SetMetadata(ImplementationStatus value) => _metadata = value;

    public object? GetPayload() => _value;

    public void SetPayload(object? value) => _value = value;
}
