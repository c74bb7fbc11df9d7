using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Batch response, see https://developer.microsoft.com/en-us/graph/docs/concepts/json_batching#response
/// </summary>
[Serializable]
public class BatchResponseModel
{
    /// <summary>
    /// Starts as an empty list so AddResponses works before deserialization assigns one.
    /// </summary>
    private IList<GenericResponseModel> _responses = new List<GenericResponseModel>();

    /// <summary>
    /// Gets or sets the responses.
    /// </summary>
    [JsonProperty("responses")]
    public IList<GenericResponseModel> Responses
    {
        get => _responses;
        set => _responses = value;
    }

    /// <summary>
    /// Adds the responses.
    /// </summary>
    /// <param name="response">The response.</param>
    public void AddResponses(GenericResponseModel response)
    {
        // Copies Id, Status and Body into a new instance, so later changes to the caller's object
        // do not reach this list; any other fields of the response are not carried over.
        Responses.Add(new GenericResponseModel
        {
            Id = response.Id,
            Status = response.Status,
            Body = response.Body,
        });
    }
}
