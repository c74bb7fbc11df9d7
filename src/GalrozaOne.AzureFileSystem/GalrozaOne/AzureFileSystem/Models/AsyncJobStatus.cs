namespace GalrozaOne.AzureFileSystem.Models;

/// <summary>
/// Exposes the progress of a background job on the storage service; both values are filled from the
/// response fields named in MappedProperty, so those names must match the service's spelling
/// exactly.
/// </summary>
public class AsyncJobStatus : MappedObject
{
    /// <summary>
    /// Gets the percent of the complete.
    /// </summary>
    /// <value>
    /// The percent of the complete.
    /// </value>
    [MappedProperty("percentageComplete")]
    public double PercentageComplete { get; set; }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    [MappedProperty("status")]
    public AsyncJobStatusCode Status { get; set; }
}
