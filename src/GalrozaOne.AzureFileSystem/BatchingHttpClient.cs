using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GalrozaOne.AzureFileSystem.Helper;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Time;
using GalrozaOne.Utility;

/// <summary>
/// Batched HTTP client: schedule the requests (=async),
/// but process the queued ones only when requested
/// </summary>
/// <seealso cref="IAsyncHttpClient" />
internal sealed class BatchingHttpClient : IAsyncHttpClient
{
    private readonly List<PendingRequest> _batchRequests = [];

    private readonly object _batchRequestLock = new();

    /// <summary>
    /// Schedules the request, returns immediately
    /// </summary>
    public Task<TResult> Invoke<TResult>(string url, string method, object body = null)
    {
        var tcs = new TaskCompletionSource<TResult>();
        var batchRequest = new PendingRequest()
        {
            Url = url,
            Method = method,
            Body = body,
            OnCompleted = (status, responseBody, contentType) => tcs.SetResult((TResult)BodyConverter.CreateResponse(responseBody, contentType)),
            OnFailed = exception => tcs.SetException(exception)
        };

        _batchRequests.Add(batchRequest);

        return tcs.Task;
    }

    /// <summary>
    /// Schedules the request, returns immediately
    /// </summary>
    public Task Invoke(string url, string method, object body = null)
    {
        throw new NotSupportedException();
    }

    public int GetPendingCount()
    {
        return _batchRequests.Count;
    }

    /// <summary>
    /// Sends batched requests
    /// </summary>
    /// <returns>Suggested number</returns>
    /// <param name="batchSize">Expected count of elements in each request</param>
    public int SendChunked(AzureHttpClient httpClient, TimeSpan timeout, int batchSize)
    {
        // The result starts at batchSize and can only go down, so it reports the smallest peak
        // success count across all chunks as the suggested next batch size.
        var count = batchSize;
        foreach (var batch in TakeBatchedRequests(batchSize))
        {
            count = Math.Min(SendChunked(httpClient, timeout, batch), count);
        }

        return count;
    }

    /// <summary>
    /// Sends the requests, only one at a time
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="timeout">The timeout.</param>
    /// <param name="batchRequests">The batch requests.</param>
    /// <returns></returns>
    private int SendChunked(AzureHttpClient httpClient, TimeSpan timeout, IEnumerable<PendingRequest> batchRequests)
    {
        var requestsById = new Dictionary<string, PendingRequest>();
        var batchRequestModels = new List<GenericRequestModel>();

        foreach (var batchRequest in batchRequests)
        {
            var requestModel = CreateRequestModel(batchRequest);
            batchRequestModels.Add(requestModel);
            // Ids are fresh GUIDs, so keys never collide, and removing an entry from this map
            // marks that request as settled.
            requestsById[requestModel.Id] = batchRequest;
        }

        lock (_batchRequestLock)
        {
            return SendBatchedRequestsLocked(httpClient, batchRequestModels, requestsById, timeout);
        }
    }

    /// <summary>
    /// Sends the requests, only one at a time
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="batchRequestModels">The batch requests.</param>
    /// <param name="requestsById">The batch requests by identifier.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns></returns>
    private static int SendBatchedRequestsLocked(
        AzureHttpClient httpClient,
        List<GenericRequestModel> batchRequestModels,
        IDictionary<string, PendingRequest> requestsById,
        TimeSpan timeout)
    {
        // The deadline is fixed once for the whole batch, so every retry round shares the same
        // timeout rather than each round getting its own.
        var expiration = Now.DateTimeUtc + timeout;
        var backoff = TimeSpan.Zero;
        var count = 0;
        var previousSize = 0;
        // Each round re-posts only the requests still in requestsById and ends when none remain.
        // The return value is the largest number of successes seen in any single round.
        while (true)
        {
            // max of last & current
            if (count > previousSize)
                previousSize = count;
            var batchRequestModel = new BatchRequestModel()
            {
                // not already processed
                Requests = batchRequestModels.Where(r => requestsById.ContainsKey(r.Id)).ToList()
            };

            // no more request: return
            if (batchRequestModel.Requests.Count == 0)
                return previousSize;

            // at least after first
            if (backoff > TimeSpan.Zero)
                Fiber.Sleep(backoff);

            Log9.WriteDebug($"Posting {batchRequestModel.Requests.Count}/{batchRequestModels.Count} requests in batch");
            // The whole batch goes out as one POST to the "$batch" endpoint. Each entry is matched
            // back to its pending request by the Id generated in CreateRequestModel.
            BatchResponseModel batchResponse;
            try
            {
                (var httpResponseMessage, batchResponse) = httpClient.Post<BatchResponseModel>("$batch", batchRequestModel);
                GraphService.CheckError(httpResponseMessage);
            }
            catch (Exception exception)
            {
                foreach (var pending in requestsById.Values.ToList())
                    pending.OnFailed(exception);
                requestsById.Clear();
                return previousSize;
            }
            // Expiry is checked after the response arrives, so one more round is always sent
            // before a retryable failure becomes final.
            var expired = expiration.IsExpired();
            (backoff, count) = ProcessResponse(requestsById, batchResponse, expired);
        }
    }

    /// <summary>
    /// Processes the response, executing OnCompleted and OnFailed depending on response content.
    /// </summary>
    /// <param name="requestsById">The requests by identifier.</param>
    /// <param name="responseModel">The response model.</param>
    /// <param name="expired"></param>
    /// <returns>back-off, number of successful responses</returns>
    private static (TimeSpan Backoff, int Count) ProcessResponse(
        IDictionary<string, PendingRequest> requestsById, BatchResponseModel responseModel, bool expired)
    {
        // The back-off starts at one second for the next round and is raised, never lowered, by a
        // larger Retry-After from any 429 in the batch.
        var backoff = 1.s();
        var count = 0;
        foreach (var response in responseModel.Responses)
        {
            // This throws if the response carries an Id that is not pending. That includes an Id
            // already removed earlier in this same loop.
            var batchRequest = requestsById[response.Id];
            response.Headers.TryGetValue("Content-Type", out var contentType);

            // no back-off on a definitive response
            var exception = GraphService.CreateException(response.Status, () => response.Body.ToString());
            if (exception == null)
            {
                // remember to remove them
                count++;
                // The request is removed before its callback runs, so a callback that throws never
                // leaves a settled request to be re-sent.
                requestsById.Remove(response.Id);
                batchRequest.OnCompleted(response.Status, response.Body, contentType);
                continue;
            }

            Log9.WriteDebug($"ProcessRequestWithRetryResponse for {response.Id} ({batchRequest.Method} {batchRequest.Url}) failed: {exception}");

            // check rate
            var tooManyRequests = response.Status == HttpStatusCode.TooManyRequests;
            if (tooManyRequests && response.Headers.TryGetValue("Retry-After", out var retryAfter))
            {
                var backoffFromRetry = HttpClientHelper.ParseRetryAfter(retryAfter);
                if (backoffFromRetry > backoff) backoff = backoffFromRetry;
            }

            // Only 429 and 5xx responses are retried. Any other error status fails the request at
            // once, and after expiry retryable ones fail too.
            var retry = tooManyRequests || (int)response.Status >= 500;
            if (!expired && retry)
                continue;

            requestsById.Remove(response.Id);
            batchRequest.OnFailed(exception);
        }

        return (backoff, count);
    }

    /// <summary>
    /// Takes all the currently batched requests.
    /// Warning: use the returned IEnumerable.
    /// Use <see cref="EnumerableExtensions.Read{T}"/>
    /// </summary>
    /// <param name="batchSize">Maximum size of batch.</param>
    /// <returns></returns>
    private IEnumerable<ICollection<PendingRequest>> TakeBatchedRequests(int batchSize)
    {
        // The chunks are read out before Clear, so the cleared list does not empty the returned
        // sequence.
        var batchedRequests = _batchRequests.Chunk(batchSize).Read();
        _batchRequests.Clear();
        return batchedRequests;
    }

    /// <summary>
    /// Creates the request model.
    /// </summary>
    /// <param name="batchRequest">The batch request.</param>
    /// <returns></returns>
    private static GenericRequestModel CreateRequestModel(PendingRequest batchRequest)
    {
        var requestModel = new GenericRequestModel
        {
            Id = Guid.NewGuid().ToString("N"),
            Url = batchRequest.Url,
            Method = batchRequest.Method
        };

        var (genericBody, genericContentType) = BodyConverter.ToBodyAndType(batchRequest.Body);
        requestModel.Body = genericBody;
        // The Headers dictionary is created only when a content type exists. Objects converted to
        // JObject get no explicit Content-Type.
        if (genericContentType != null)
            (requestModel.Headers ??= new Dictionary<string, string>())["Content-Type"] = genericContentType;

        return requestModel;
    }

    private sealed class PendingRequest
    {
        public string Url;
        public string Method;
        public object Body;
        public Action<HttpStatusCode, object, string> OnCompleted;
        public Action<Exception> OnFailed;
    }
}
