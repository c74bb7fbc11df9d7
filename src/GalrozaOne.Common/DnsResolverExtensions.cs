using GalrozaOne.Net.Name;

/// <summary>
/// IDnsResolver extensions
/// </summary>
internal static class DnsResolverExtensions
{
    /// <summary>
    /// Wraps the resolver in a filtering resolver.
    /// </summary>
    /// <param name="resolver">The resolver.</param>
    /// <returns>The wrapping resolver.</returns>
    public static IDnsResolver WrapResolver(this IDnsResolver resolver)
        => new FilteringDnsResolver(resolver);

    /// <summary>
    /// Combines two resolvers into a fallback resolver.
    /// </summary>
    /// <param name="resolver1">The resolver1.</param>
    /// <param name="resolver2">The resolver2.</param>
    /// <returns>The combined resolver.</returns>
    public static IDnsResolver Combine(this IDnsResolver resolver1, IDnsResolver resolver2)
        => new FallbackDnsResolver(new[] { resolver1, resolver2 });

    /// <summary>
    /// Uses a remote connection as a resolver.
    /// </summary>
    /// <param name="connection">The remote connection.</param>
    /// <returns>The adapting resolver.</returns>
    public static IDnsResolver ToResolver(this IRemoteConnection connection)
        => new DnsResolverAdapter(connection);
}
