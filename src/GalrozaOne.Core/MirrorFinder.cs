/*
 * Probes the mirror hosts of a Prilanix server over TLS and reports, for each mirror, whether it
 * can be reached, whether it answers the API and whether its certificate is accepted; it also
 * filters server nodes down to the ones that can be connected. A probe runs EnumerateMirrors, then
 * the cached CheckPrilanixServer, then CheckPrilanixServerRetrying, then CheckPrilanixServerCore.
 * That last step builds an HTTP client that records the peer certificate, and GetStatus then reads
 * the API level while GetCertificate judges that certificate. Probe results sit in a static
 * 30-minute cache that WhereAvailable reads back without probing, and nonce-validated certificates
 * sit in a separate 10-minute cache keyed by serial number. The catch blocks turn most failures
 * into status values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Cache;
using GalrozaOne.Core;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Security.Certificates.Store;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Net.Name;
using GalrozaOne.Security.Certificates;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;

/// <summary>
/// Prilanix client, finding the available mirrors.
/// </summary>
// ReSharper disable once InconsistentNaming
internal sealed class MirrorFinder : GalrozaOne.Server.Client.Http.PrilanixClient
{
    /// <summary>
    /// Static, so every instance shares it. It is keyed by the requested host plus the mirror
    /// transport, so two requested hosts that use the same mirror get separate entries.
    /// </summary>
    private static readonly ICache<(string Host, HostPortTransport), PrilanixServerStatus> prilanixClientStatusCache = new MemoryCache<(string, HostPortTransport), PrilanixServerStatus>(30.Minutes());
    /// <summary>
    /// Wrapped by CacheFactory.AsThreadSafe and keyed only by certificate serial number, so a
    /// validation done through one host's REST client serves any host that presents the same serial
    /// within 10 minutes.
    /// </summary>
    private static readonly ICache<string, X509Certificate2?> prilanixClientCertificateCache = CacheFactory.AsThreadSafe<string, X509Certificate2?>(new MemoryCache<string, X509Certificate2?>(10.Minutes()));

    /// <inheritdoc />
    protected override IEnumerable<PrilanixServerStatus> EnumerateMirrors(Uri uri)
    {
        // Mirrors are probed in the order this returns. The iterator is lazy, so a mirror is only
        // contacted when the consumer asks for its status.
        var hostMirrors = GetOrderedHostMirrors(uri.Host);
        // Splits the overall connect timeout evenly across mirrors, so a 12 s timeout over 3
        // mirrors gives each probe 4 s. The share is converted to retry parameters by the explicit
        // cast below.
        var mirrorTimeout = Parameters.ConnectTimeout / (double)hostMirrors.Length;
        foreach (var host in hostMirrors)
        {
            var mirrorTransport = GetHostPortTransport(host, uri);
            PrilanixServerStatus? prilanixServerStatus = null;
            try
            {
                // The cache key keeps uri.Host, not the mirror host. CheckPrilanixServerCore uses
                // that host to build the reported Uri.
                prilanixServerStatus = CheckPrilanixServer((uri.Host, mirrorTransport), (HttpConnectionRetryParameters)mirrorTimeout);
            }
            catch (FileSystem9ConnectionException)
            {
                Log9.WriteError($"Connection error to {mirrorTransport.Scheme}://{mirrorTransport.Host}:{mirrorTransport.Port}");
            }
            // A null status only happens when the exception above was caught. The placeholder
            // makes sure each mirror yields exactly one status.
            yield return prilanixServerStatus ?? new PrilanixServerStatus
            {
                Uri = uri,
                MirrorUri = mirrorTransport.Uri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
    }

    /// <summary>
    /// Checks the prilanix server.
    /// </summary>
    /// <param name="mirrorTransport">The mirror transport.</param>
    /// <param name="retryParameters">The retry parameters.</param>
    /// <returns></returns>
    private PrilanixServerStatus CheckPrilanixServer((string Host, HostPortTransport Transport) mirrorTransport, HttpConnectionRetryParameters retryParameters)
        => prilanixClientStatusCache.Get(mirrorTransport, k => CheckPrilanixServerRetrying(k, retryParameters));

    /// <summary>
    /// Every mirror is reached over secure transport on the requested URI's port. Uri.Port is -1
    /// when the scheme has no known default and no port is given, and that case falls back to 443.
    /// </summary>
    private static HostPortTransport GetHostPortTransport(string host, Uri uri)
    {
        if (uri.Port == -1)
            return new HostPortTransport(host, 443, TransportSecurity.Secure);
        return new HostPortTransport(host, uri.Port, TransportSecurity.Secure);
    }

    /// <summary>
    /// Checks the prilanix server, retrying while no valid certificate is found.
    /// </summary>
    /// <param name="mirrorTransport">The mirror transport.</param>
    /// <param name="retryParameters">The retry parameters.</param>
    /// <returns></returns>
    private PrilanixServerStatus CheckPrilanixServerRetrying((string Host, HostPortTransport Transport) mirrorTransport, HttpConnectionRetryParameters retryParameters)
    {
        // Only NoValidCertificate is retried. The loop returns once retry passes 3, so there are
        // at most five attempts with four one-second pauses between them.
        var retry = 0;
        while (true)
        {
            var prilanixServerStatus = CheckPrilanixServerCore(mirrorTransport, retryParameters);
            if (prilanixServerStatus.ConnectionStatus != PrilanixServerConnectionStatus.NoValidCertificate || retry > 3)
                return prilanixServerStatus;
            Fiber.Sleep(1.Seconds());
            ++retry;
        }
    }

    /// <summary>
    /// Checks the prilanix server.
    /// Defines API level then get authentication certificate, depending on API level
    /// </summary>
    /// <param name="mirrorTransport">The mirror transport.</param>
    /// <param name="retryParameters">The retry parameters.</param>
    /// <returns></returns>
    private PrilanixServerStatus CheckPrilanixServerCore((string Host, HostPortTransport Transport) mirrorTransport, HttpConnectionRetryParameters retryParameters)
    {
        // Uri carries the requested host (the first tuple item) and MirrorUri carries the mirror
        // host (the transport's host); both use the mirror's scheme and port.
        var mirrorAddress = new Uri($"{mirrorTransport.Transport.Scheme}://{mirrorTransport.Host}:{mirrorTransport.Transport.Port}");
        var initialUri = new Uri($"{mirrorTransport.Transport.Scheme}://{mirrorTransport.Transport.Host}:{mirrorTransport.Transport.Port}");
        try
        {
            string? remoteCertificateBase64Line = null;
            Func<SslProtocols>? tlsProtocol = null;
            using var httpClient = CreateHttpClient(null,
                parameters => parameters with
                {
                    CertificateValidation = (_, certificate, ssl) =>
                    {
                        // The TLS callback accepts every peer certificate and only records it as a
                        // Base64 line; the acceptance decision is made afterwards by
                        // GetCertificate.
                        remoteCertificateBase64Line = certificate != null ? certificate.ToBase64Line() : null;
                        // Stored as a lambda so SslProtocol is read when the status is built, not
                        // inside the callback. If no handshake happened it stays null and
                        // TlsProtocol is null.
                        tlsProtocol = () => ssl.SslProtocol;
                        return true;
                    },
                    NameResolution = DnsEx.GetHostAddresses,
                    RetryParameters = retryParameters,
                });
            // The certificate is passed as a getter because the callback only fills
            // remoteCertificateBase64Line during the handshake triggered by the first REST call;
            // reading the variable now would give null.
            var (status, authenticationCertificate) = GetStatus(initialUri, httpClient, () => remoteCertificateBase64Line);
            // Runs before the retry loop checks the status, so when invalid certificates are
            // allowed the loop never sees NoValidCertificate.
            status = ValidateCertificateOverride(status, initialUri);
            Log9.WriteDebug($"Status for {initialUri}: {status}");
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = status,
                AuthenticationCertificate = authenticationCertificate,
                TlsProtocol = tlsProtocol?.Invoke(),
            };
        }
        catch (ConnectionException)
        {
            // ConnectionException maps to NoConnection without logging. The handlers below log
            // first, and only FileNotFoundException maps to NoPrilanixServer.
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
        catch (FileNotFoundException)
        {
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoPrilanixServer,
            };
        }
        catch (HttpTransportException e)
        {
            Log9.WriteError($"HTTP Transport exception: {e}");
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
        catch (SocketException e)
        {
            Log9.WriteError($"Socket exception: {e}");
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
        catch (FileSystem9ConnectionException e)
        {
            Log9.WriteError($"FS9 connection exception: {e}");
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
        catch (FileSystem9Exception e)
        {
            Log9.WriteError($"Error in Prilanix server check: {e}");
            return new PrilanixServerStatus
            {
                Uri = mirrorAddress,
                MirrorUri = initialUri,
                ConnectionStatus = PrilanixServerConnectionStatus.NoConnection,
            };
        }
    }

    /// <summary>
    /// Gets prilanix server status
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="remoteCertificateBase64LineRetrieval">The remote certificate Base64 line retrieval.</param>
    /// <returns></returns>
    private (PrilanixServerConnectionStatus Status, X509Certificate2? AuthenticationCertificate) GetStatus(Uri uri, HttpClient httpClient, Func<string?> remoteCertificateBase64LineRetrieval)
    {
        try
        {
            var restClient = new HttpClientRestClient(uri, httpClient);
            // This first request drives the TLS handshake, which is why the certificate getter is
            // invoked only after it returns.
            var apiLevel = restClient.Handle<IPrilanixApi9>().GetApiLevel();
            var serverCertificate = GetCertificate(uri, remoteCertificateBase64LineRetrieval.Invoke(), apiLevel, restClient);
            // A null certificate becomes NoValidCertificate, the only status the retry loop
            // repeats.
            return serverCertificate is not null ? (PrilanixServerConnectionStatus.Valid, serverCertificate) : (PrilanixServerConnectionStatus.NoValidCertificate, serverCertificate);
        }
        catch
        {
            // Any failure, including the HttpTransportException from GetCertificate, is reported
            // as NoPrilanixServer rather than propagated.
            return (PrilanixServerConnectionStatus.NoPrilanixServer, null);
        }
    }

    /// <summary>
    /// Returns the remote certificate if it is itself a server or appliance certificate. Otherwise,
    /// for API level 9.9 or higher, it returns the nonce-validated one, and in every other case it
    /// returns null.
    /// </summary>
    [CanBeNull]
    private X509Certificate2? GetCertificate(Uri uri, string? remoteCertificateBase64Line, Version? apiLevel, HttpClientRestClient restClient)
    {
        // The resulting exception is caught in GetStatus as NoPrilanixServer, so despite its
        // message this case is not retried.
        if (remoteCertificateBase64Line is null)
            throw new HttpTransportException($"Can’t get server certificate on {uri.Host}, retrying");
        // first certificate, the one sent by the server
        var remoteCertificate = remoteCertificateBase64Line.FromBase64Line();
        var isServerCertificate = remoteCertificate.IsServerOrApplianceCertificate();
        X509Certificate2? serverCertificate = isServerCertificate ? remoteCertificate : null;
        // With Version comparison, 9.8 gives false, 9.9 or 10.0 gives true, and a null apiLevel
        // gives false, so those cases keep serverCertificate null.
        if (!isServerCertificate && apiLevel >= new Version(9, 9))
            // management for overloaded certificate
            serverCertificate = GetValidatedCertificate(restClient, remoteCertificate);
        Log9.WriteDebug($"Certificate for {uri.Host}:\n{remoteCertificate.ToDisplayString()}");
        return serverCertificate;
    }

    /// <summary>
    /// Only NoValidCertificate is changed; every other status passes through untouched.
    /// </summary>
    private PrilanixServerConnectionStatus ValidateCertificateOverride(PrilanixServerConnectionStatus status, Uri uri)
    {
        // check for certificate alteration
        if (status != PrilanixServerConnectionStatus.NoValidCertificate)
            return status;
        if (Parameters.AllowInvalidCertificate)
        {
            Log9.WriteWarning($"Ignoring overriden certificate for server {uri.Host}");
            // The status becomes Valid while AuthenticationCertificate stays null, so callers must
            // not assume a Valid status carries a certificate.
            return PrilanixServerConnectionStatus.Valid;
        }

        Log9.WriteFailure($"Certificate for server {uri.Host} is altered");
        return status;
    }

    /// <summary>
    /// Gets the server authentication certificate, validated by a signed nonce (cached by serial number).
    /// </summary>
    /// <param name="restClient">The rest client.</param>
    /// <param name="remoteCertificate">The remote certificate.</param>
    /// <returns></returns>
    [CanBeNull]
    private X509Certificate2? GetValidatedCertificate(HttpClientRestClient restClient, X509Certificate2 remoteCertificate)
        => prilanixClientCertificateCache.Get(remoteCertificate.SerialNumber, k => GetValidatedCertificateCore(restClient, remoteCertificate));

    /// <summary>
    /// Gets the server authentication certificate, validated by a signed nonce.
    /// </summary>
    /// <param name="restClient">The rest client.</param>
    /// <param name="remoteCertificate">The remote certificate.</param>
    /// <returns></returns>
    [CanBeNull]
    private X509Certificate2? GetValidatedCertificateCore(HttpClientRestClient restClient, X509Certificate2 remoteCertificate)
    {
        // The "N" format gives 32 hex digits without hyphens. A new value per call means the
        // signature checked below must be over this request's nonce.
        var nonceH = Guid.NewGuid().ToString("N");

        var securityApiH = restClient.Handle<ISecurityPrilanixApi9>();
        // Calling ToString on a string returns the same string, so the server receives the exact
        // nonce that is checked below.
        var nonceHString = nonceH.ToString();
        // Sends the current credential's name, or null when no credentials set exists.
        var serverCertificateH = securityApiH.GetServerCertificates(nonceHString, out var serverSignature, CredentialsSet?.GetCredential()?.Name);
        // Both conditions must hold: the returned certificate is a server or appliance
        // certificate, and its signature over the nonce verifies against the certificate presented
        // in the TLS handshake.
        return serverCertificateH.AuthenticationCertificate.IsServerOrApplianceCertificate() && serverCertificateH.CheckSignature(nonceH, remoteCertificate) ? serverCertificateH.AuthenticationCertificate : null;
    }

    /// <summary>
    /// Keeps the available server nodes, in their original order:
    /// - local servers
    /// - servers known as connectable
    /// - other servers found connectable
    /// </summary>
    /// <param name="serverNodes">The server nodes.</param>
    /// <returns></returns>
    public override IEnumerable<ServerNode> WhereAvailable(IEnumerable<ServerNode> serverNodes)
    {
        // Maps each node to its input position so the final OrderBy can restore the caller's
        // order. Nodes that are equal under ServerNode equality make ToDictionary throw.
        var serverNodeIndexes = serverNodes.Select((n, i) => (i, n)).ToDictionary(x => x.n, x => x.i);
        // Materialising here runs the lazy GetKnownAvailableNodes once, and makes the Contains
        // lookups below hash lookups.
        var orderedServerNodes = GetKnownAvailableNodes(serverNodeIndexes.Keys).ToImmutableHashSet();
        // Only nodes that are neither local nor cached as connectable are probed, in parallel. For
        // input A (uncached), B (local) and C (cached Valid), only A is probed, and if it connects
        // the result is A, B, C by indexes 0, 1, 2.
        return serverNodeIndexes.Keys
            .Where(n => !orderedServerNodes.Contains(n))
            .AsParallel()
            .Select(n => (n, GetStatus(n.GetEntryPath().Uri)))
            .Read()
            .Where(x => x.Item2.CanConnect())
            .Select(x => x.n)
            .Concat(orderedServerNodes)
            .OrderBy(n => serverNodeIndexes[n])
            .Read();
    }

    /// <summary>
    /// Enumerates the local server nodes, then the ones known as connectable.
    /// </summary>
    /// <param name="serverNodes">The server nodes.</param>
    /// <returns></returns>
    private static IEnumerable<ServerNode> GetKnownAvailableNodes(IEnumerable<ServerNode> serverNodes)
    {
        // A dictionary, so a node listed twice is reported once.
        var serverStatusList = new Dictionary<ServerNode, PrilanixServerStatus>();
        foreach (var serverNode in serverNodes)
        {
            // Local nodes are yielded at once without any cache lookup or probe.
            if (serverNode.IsLocal())
            {
                yield return serverNode;
                continue;
            }

            // Uses TryGet, so this never probes. The key repeats the node host in both positions,
            // so it only finds EnumerateMirrors entries where the mirror host equals the requested
            // host.
            if (prilanixClientStatusCache.TryGet((serverNode.Host, GetHostPortTransport(serverNode.Host, serverNode.GetEntryPath().Uri)), out var serverStatus))
                serverStatusList[serverNode] = serverStatus;
        }
        // Cached nodes are yielded only after every local node, and only if their cached status
        // allows a connection.
        foreach (var serverStatus in serverStatusList.Where(x => x.Value.ConnectionStatus.CanConnect()))
            yield return serverStatus.Key;
    }
}
