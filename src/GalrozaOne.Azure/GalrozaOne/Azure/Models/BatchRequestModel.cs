using System;
using System.Collections.Generic;
using GalrozaOne.Utility;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// A batch request, see https://developer.microsoft.com/en-us/graph/docs/concepts/json_batching#requests
/// </summary>
[Serializable]
public class BatchRequestModel
{
    private List<GenericRequestModel> _requests = new();

    /// <summary>
    /// List of Requests
    /// </summary>
    [JsonProperty("requests")]
    public List<GenericRequestModel> Requests
    {
        get => _requests;
        set => _requests = value;
    }

    /// <summary>
    /// Adds the request.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="url">The URL.</param>
    /// <param name="body">The body.</param>
    public void AddRequest(string method, string url, object body)
    {
        // Ids are one-based positions in the list, so the first request gets "1"; after Clear
        // numbering restarts at "1".
        var id = Requests.Count + 1;
        Requests.Add(new GenericRequestModel
        {
            Id = id.ToString(),
            Method = method,
            Url = url,
            Body = body,
        });
    }

    /// <summary>
    /// Adds the sequential request.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <param name="url">The URL.</param>
    /// <param name="body">The body.</param>
    /// <returns>id</returns>
    public string AddSequentialRequest(string method, string url, object body)
    {
        // Id is taken before the add, so it equals the new request's one-based position;
        // ToNeutralString keeps the digits culture-independent.
        var id = (Requests.Count + 1).ToNeutralString();
        // DependsOn is evaluated after the request is already in the list, so Requests is never
        // empty here and Count already includes the new entry.
        Requests.Add(new GenericRequestModel
        {
            Id = id,
            Method = method,
            Url = url,
            Body = body,
            DependsOn = Requests.IsNullOrEmpty() ? null : new[] { Requests.Count },
        });
        // Callers can use this id to match the entry in the batch response.
        return id;
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        Requests.Clear();
    }

    /// <summary>
    /// Gets the length.
    /// </summary>
    /// <value>
    /// The length.
    /// </value>
    public int Length => Requests.Count;
}
