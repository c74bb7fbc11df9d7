using System;
using System.Net;

namespace GalrozaOne.Http.Net;

/// <summary>
/// Proxy function delegate for connect
/// </summary>
/// <param name="target">The target.</param>
/// <remarks>
/// Returned value is Tuple, first is proxy EndPoint, then credentials (including realm in NetworkCredential)
/// </remarks>
public delegate Tuple<EndPoint, NetworkCredential?> HttpProxy(EndPoint target);
