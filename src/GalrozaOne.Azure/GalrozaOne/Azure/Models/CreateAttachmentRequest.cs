using System;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Create Attachment Request
/// </summary>
[Serializable]
public class CreateAttachmentRequest
{
    /// <summary>
    /// Get and set the attachmentItem
    /// </summary>
    [JsonProperty("attachmentItem")]
    public AttachmentItem? AttachmentItem { get; set; }
}
