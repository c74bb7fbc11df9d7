using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Server.Client.Unified;

/// <summary>
/// What a <see cref="PrilanixApi9Client"/> connects with: credentials and server nodes.
/// </summary>
/// <param name="Credentials">The credentials (null: anonymous).</param>
/// <param name="ServerNodes">The server nodes.</param>
public record PrilanixApi9ClientParameters(ICredentialsSet? Credentials, IEnumerable<ServerNode> ServerNodes);
