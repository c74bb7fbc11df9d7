/*
 * Holds the reverse proxy settings returned by the agent API's configuration endpoint; every
 * member is nullable, so a value that was not supplied stays null.
 */
using System;
using System.Collections.Immutable;

namespace GalrozaOne.Backup;

public class ReverseProxyInformation
{
    public bool? Allow { get; init; }
    public Uri? Host { get; init; }
    public ImmutableArray<string>? Proxy { get; init; }
    public string? LiteralPrivateKeyCredential { get; init; }
    public string? AccountName { get; init; }
    public string? LiteralCoreAuthenticationKey { get; init; }
    public string? Namespace { get; init; }
}
