using System.Net;
using System.Net.Sockets;

namespace GalrozaOne.Http.Net;

/// <summary>
/// Proxy function delegate for connect
/// </summary>
/// <param name="target">The target.</param>
public delegate Socket ConnectProxy(EndPoint target);
