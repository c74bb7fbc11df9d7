using System.Runtime.Serialization;

// SERVER

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Retention scenario step
/// </summary>
[DataContract(Name = nameof(RetentionStep))]
public class RetentionStep
{
    /// <summary>
    /// Initializes a new <see cref="RetentionStep"/> instance.
    /// </summary>
    /// <param name="afterHours">The after hours.</param>
    /// <param name="keepEveryHours">The keep every hours.</param>
    public RetentionStep(int afterHours, int? keepEveryHours)
    {
        // No range check is made, so negative or zero ages are stored as given.
        AfterHours = afterHours;
        // Null means no spacing is set; with EmitDefaultValue off it is omitted from the output
        // rather than written as null.
        KeepEveryHours = keepEveryHours;
    }

    /// <summary>
    /// Gets or sets the minimal snapshot age (in hours).
    /// </summary>
    [DataMember(Name = nameof(AfterHours))]
    public int AfterHours { get; set; }
    /// <summary>
    /// Gets or sets the spacing between kept snapshots (in hours).
    /// </summary>
    [DataMember(Name = nameof(KeepEveryHours), EmitDefaultValue = false)]
    public int? KeepEveryHours { get; set; }
}
