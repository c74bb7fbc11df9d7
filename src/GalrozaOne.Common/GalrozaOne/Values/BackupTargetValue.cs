using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Known entry type
/// </summary>
[DataContract(Name = nameof(BackupTargetValue))]
[DimensionProperties("backup-target")]
public partial class BackupTargetValue : AnyValue<string>
{
    /// <summary>
    /// Converts a <see cref="string"/> to a <see cref="BackupTargetValue"/>
    /// </summary>
    /// <param name="l">The string.</param>
    /// <returns>A literal value which exactly matches <paramref name="l"/>.</returns>
    public static implicit operator BackupTargetValue(string l) => new(l);
}
