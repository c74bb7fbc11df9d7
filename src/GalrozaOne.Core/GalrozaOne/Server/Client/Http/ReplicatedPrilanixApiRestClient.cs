using System.Reflection;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// Serves a Prilanix API on several server nodes at once, with no balancing: a reading call is answered by the
/// first node that can, a writing call is sent to every node.
/// </summary>
public class ReplicatedPrilanixApiRestClient : PrilanixApiRestClient
{
    private readonly IReadOnlyList<ServerNode> _serverNodes;
    private readonly PrilanixClient _prilanixClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReplicatedPrilanixApiRestClient"/> class.
    /// </summary>
    /// <param name="accountName">The account the calls are made for, when they don't name one.</param>
    /// <param name="serverNodes">The server nodes.</param>
    /// <param name="localApiServiceProvider">The local API service provider, if any.</param>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="parameters">The client parameters.</param>
    public ReplicatedPrilanixApiRestClient(AccountName? accountName, IEnumerable<ServerNode> serverNodes, IServiceProvider? localApiServiceProvider,
        ICredentialsSet? credentialsSet, PrilanixClientParameters? parameters)
        : base(accountName ?? credentialsSet?.GetCredential()?.AsAccountName(), localApiServiceProvider)
    {
        _serverNodes = serverNodes.ToArray();
        _prilanixClient = PrilanixClient.Create(credentialsSet, parameters);
    }

    /// <inheritdoc />
    protected override object? Invoke(MethodInfo targetMethod, IList<object?> arguments, string preferredMimeType)
    {
        var restCall = RestClient.GetCall(null, targetMethod, arguments, preferredMimeType, PostProcessArgument);
        var isWrite = restCall?.RequestMethod is "POST" or "PUT" or "DELETE";
        object? result = null;
        Exception? lastException = null;
        var succeeded = false;
        foreach (var serverNode in _serverNodes)
        {
            try
            {
                var value = GetResult(restCall, targetMethod.ReturnType, serverNode.GetEntryPath().Uri!, targetMethod.GetParameters(), arguments);
                if (!succeeded)
                    result = value;
                succeeded = true;
                if (!isWrite)
                    break;
            }
            catch (Exception e) when (e is GalrozaOne.Exceptions.ConnectionException or System.IO.IOException or System.Net.Sockets.SocketException
                                          or GalrozaOne.Http.Exceptions.HttpTransportException)
            {
                lastException = e;
            }
        }
        if (!succeeded)
            throw lastException ?? new InvalidOperationException("No server node to send to");
        return result;
    }

    /// <inheritdoc />
    protected override HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? retryParameters = null)
        => _prilanixClient.SendRequest(httpRequest, null, retryParameters);

    /// <inheritdoc />
    public override void Dispose()
    {
        _prilanixClient.Dispose();
        base.Dispose();
    }
}
