using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Serialization;

namespace GalrozaOne.Values;

/// <summary>
/// Known entry type
/// </summary>
[DataContract(Name = nameof(EntryValue))]
[DimensionProperties("event")]
public partial class EntryValue : AnyValue<Log9Entry>
{
    /// <summary>
    /// Converts a <see cref="Log9Entry"/> to a <see cref="EntryValue"/>
    /// </summary>
    /// <param name="l">The <see cref="Log9Entry"/>.</param>
    /// <returns>EntryValue.</returns>
    public static implicit operator EntryValue(Log9Entry l) => new(l);
}
