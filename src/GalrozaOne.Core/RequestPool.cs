/*
 * Keeps at most one ClientRequest per (host, port) target, with every access locked on the
 * dictionary. Swap and Remove hand the previously held request back so the caller can deal with
 * it. DrainAll empties the pool.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Named set of held requests, one per target host and port.
/// </summary>
internal sealed class RequestPool
{
    private readonly string _name;

    // Held request, for each target
    private readonly IDictionary<(string Host, int? Port), ClientRequest> _cachedInitRequests = new Dictionary<(string Host, int? Port), ClientRequest>();

    public RequestPool(string name)
    {
        _name = name;
    }

    public string GetName() => _name;

    public ClientRequest Swap(ClientRequest request, (string Host, int? Port) target)
    {
        lock (_cachedInitRequests)
        {
            // The found flag is ignored: when the target is missing, previous stays null and null
            // is returned.
            _ = _cachedInitRequests.TryGetValue(target, out var previous);
            _cachedInitRequests[target] = request;
            return previous;
        }
    }

    public ClientRequest Remove((string Host, int? Port) target)
    {
        lock (_cachedInitRequests)
        {
            if (!_cachedInitRequests.TryGetValue(target, out var previous))
                return null;
            // The key stays with a null value instead of being deleted, so DrainAll can still
            // return this target paired with null.
            _cachedInitRequests[target] = null;
            return previous;
        }
    }

    /// <summary>
    /// Removes and returns all held requests.
    /// </summary>
    public IEnumerable<KeyValuePair<(string Host, int? Port), ClientRequest>> DrainAll()
    {
        lock (_cachedInitRequests)
        {
            // Snapshots the entries before clearing, so callers enumerate a fixed copy after the
            // lock is released.
            var unused = _cachedInitRequests.ToArray();
            _cachedInitRequests.Clear();
            return unused;
        }
    }
}
