namespace GalrozaOne.Http;

/// <summary>
/// How long and how often a connection is tried again.
/// </summary>
public record HttpConnectionRetryParameters(TimeSpan Timeout, TimeSpan? Delay = null)
{
    public static implicit operator HttpConnectionRetryParameters(TimeSpan timeout) => new(timeout);
}

/// <summary>
/// One series of tries: the first always happens, the next ones after a delay, until the timeout is over.
/// </summary>
public class HttpConnectionRetry
{
    private readonly HttpConnectionRetryParameters? _parameters;
    private readonly DateTime _end;
    private int _tries;

    public HttpConnectionRetry(HttpConnectionRetryParameters? parameters)
    {
        _parameters = parameters;
        _end = DateTime.UtcNow + (parameters?.Timeout ?? TimeSpan.Zero);
    }

    public int Tries => _tries;

    public bool HasNextTry()
    {
        if (_tries++ == 0)
            return true;
        if (_parameters == null || DateTime.UtcNow >= _end)
            return false;
        var delay = _parameters.Delay ?? TimeSpan.FromSeconds(1);
        var left = _end - DateTime.UtcNow;
        System.Threading.Thread.Sleep(delay < left ? delay : left);
        return true;
    }
}

public static class HttpConnectionRetryExtensions
{
    /// <summary>
    /// Starts a series of tries; without parameters there is a single try.
    /// </summary>
    public static HttpConnectionRetry StartTry(this HttpConnectionRetryParameters? parameters) => new(parameters);
}
