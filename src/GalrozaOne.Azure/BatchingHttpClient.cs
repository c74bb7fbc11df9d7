/*
 * Queues HTTP calls as pending requests and later sends them in chunks as posts to the "$batch"
 * endpoint of an AzureHttpClient, with each caller's result delivered through a
 * TaskCompletionSource. Invoke<TResult> only queues a call; nothing is sent until ExecutePending
 * splits the queue into chunks of at most batchCount calls. Each call becomes a
 * GenericRequestModel with a fresh id, and responses are matched back to calls by that id.
 * Throttled (429) and 5xx responses are re-posted after a delay until the optional timeout passes,
 * while other errors fail the caller's task at once.
 */
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.Models;
using GalrozaOne.Azure.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

sealed class BatchingHttpClient : IAsyncHttpClient
{
    /// <summary>
    /// Filled by Invoke and emptied by Organize; _lock only wraps the posting of batches.
    /// </summary>
    private readonly List<PendingRequest> _calls = new();
    private readonly object _lock = new();

    public BatchingHttpClient()
    {
    }

    private sealed class PendingRequest
    {
        public string Url;
        public string Method;
        public object Body;
        public Action<HttpStatusCode, object?, string?> OnSuccess;
        public Action<Exception> OnFailure;
    }

    public Task<TResult> Invoke<TResult>(string url, string method, object body = null)
    {
        // The task completes only when ExecutePending handles this call's response, or when the
        // batch post itself fails.
        var task = new TaskCompletionSource<TResult>(); 
        _calls.Add(new()
        {
            Url = url,
            Method = method,
            Body = body,
            OnSuccess = (status, body, contentType) => task.SetResult((TResult)body), 
            OnFailure = exception => task.SetException(exception),
        });
        return task.Task;
    }

    public Task Invoke(string url, string method, object body = null)
    {
        // Only the typed Invoke<TResult> queues calls.
        throw new NotSupportedException();
    }

    public int GetPendingCount() => _calls.Count;

    private IEnumerable<ICollection<PendingRequest>> Organize(int max)
    {
        // Chunk splits the queue into arrays of at most max calls, so 45 calls with max 20 give
        // chunks of 20, 20 and 5; clearing afterwards keeps a later ExecutePending from sending
        // them again.
        var cs = GalrozaOne.Utility.EnumerableExtensions.Read(_calls.Chunk(max));
        _calls.Clear();
        return cs;
    }

    private static GenericRequestModel CreateRequest(PendingRequest call)
    {
        var request = new GenericRequestModel
        {
            Id = Guid.NewGuid().ToString("N"),
            Url = call.Url,
            Method = call.Method,
        };
        var (content, contentType) = ContentConverter.ToPayload(call.Body);
        request.Body = content;
        // The Content-Type header is added only when ToPayload reports a content type, creating
        // the header dictionary on first use.
        if (contentType != null)
            (request.Headers ??= new Dictionary<string, string>())["Content-Type"] = contentType;
        return request;
    }

    public int ExecutePending(AzureHttpClient client, TimeSpan? timeout, int batchCount)
    {
        // Starting at batchCount and taking the minimum means an empty queue returns batchCount;
        // chunks that peak at 20 and 5 successes return 5.
        var count = batchCount;
        foreach (var cs in Organize(batchCount))
            count = Math.Min(ExecutePending(client, timeout, cs), count);
        return count;
    }

    private int ExecutePending(AzureHttpClient client, TimeSpan? timeout, IEnumerable<PendingRequest> calls)
    {
        // Maps request id to call; entries leave as calls succeed or fail, and ExecuteBatch loops
        // until none remain.
        var inProgress = new Dictionary<string, PendingRequest>();
        var requests = new List<GenericRequestModel>();
        foreach (var call in calls)
        {
            var request = CreateRequest(call);
            requests.Add(request);
            inProgress[request.Id] = call;
        }
        // Concurrent ExecutePending calls post their batches one at a time.
        lock (_lock)
            return ExecuteBatch(client, requests, inProgress, timeout);
    }

    private static int ExecuteBatch(AzureHttpClient client, List<GenericRequestModel> requests, IDictionary<string, PendingRequest> inProgress, TimeSpan? timeout)
    {
        var now = GalrozaOne.Time.Now.DateTimeUtc;
        var delay = new TimeSpan();
        var okCount = 0;
        // Holds the most successes seen in one round. It is updated at the top of the loop, so the
        // last round's count is included before the empty-batch return.
        var okCountMax = 0;
        while (true)
        {
            if (okCount > okCountMax)
                okCountMax = okCount;
            // Each round re-sends only requests still in progress, in their original order.
            var batchRequest = new BatchRequestModel { Requests = requests.Where(x => inProgress.ContainsKey(x.Id)).ToList() };
            if (batchRequest.Requests.Count == 0)
                return okCountMax;
            // The first round has no wait because delay starts at zero; later rounds wait the
            // delay returned by ProcessResponses.
            if (delay > TimeSpan.Zero)
                GalrozaOne.Threading.Fiber.Sleep(delay);
            GalrozaOne.Log.Log9.WriteDebug($"Posting {batchRequest.Requests.Count}/{requests.Count} requests in batch");
            BatchResponseModel batchResponse;
            try
            {
                var (response, posted) = client.Post<BatchResponseModel>("$batch", batchRequest);
                GraphService.CheckError(response);
                batchResponse = posted;
            }
            catch (Exception ex)
            {
                // A failed post, or an error that CheckError raises for the batch response, fails
                // every remaining call with that same exception.
                foreach (var call in inProgress.Values.ToList())
                    call.OnFailure(ex);
                inProgress.Clear();
                return okCountMax;
            }
            // With a 30 s timeout and 31 s elapsed, retryOut is true and retryable errors now
            // fail; a null timeout never stops the retries.
            bool retryOut = timeout.HasValue && GalrozaOne.Time.Now.DateTimeUtc - now > timeout.Value;
            (delay, okCount) = ProcessResponses(inProgress, batchResponse, retryOut);
        }
    }

    private static (TimeSpan Delay, int OkCount) ProcessResponses(IDictionary<string, PendingRequest> inProgress, BatchResponseModel batchResponse, bool retryOut)
    {
        // Starts at the s(1) value and only grows, taking the largest Retry-After parsed from 429
        // responses.
        var delay = GalrozaOne.Utility.UnitsUtility.s(1);
        var okCount = 0;
        foreach (var r in batchResponse.Responses)
        {
            // Every response id must be one still in inProgress, or the indexer throws.
            var call = inProgress[r.Id];
            r.Headers.TryGetValue("Content-Type", out var contentType);
            // A null exception means the status counts as success.
            var exception = GraphService.CreateException(r.Status, () => $"{call.Method}/{call.Url}");
            if (exception == null)
            {
                okCount++;
                inProgress.Remove(r.Id);
                call.OnSuccess(r.Status, r.Body, contentType);
                continue;
            }
            bool thrown = r.Status == HttpStatusCode.TooManyRequests;
            if (thrown && r.Headers.TryGetValue("Retry-After", out var retryAfter))
            {
                var d = GalrozaOne.Azure.Helper.HttpClientHelper.ParseRetryAfter(retryAfter);
                if (d > delay)
                    delay = d;
            }
            // A 503 seen before the timeout stays in inProgress for the next round; after the
            // timeout, or for any other error status, the call is removed and failed.
            if ((thrown || (int)r.Status >= 500) && !retryOut)
                continue;
            inProgress.Remove(r.Id);
            call.OnFailure(exception);
        }
        return (delay, okCount);
    }
}
