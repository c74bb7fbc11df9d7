/*
 * Wraps a StorageDescriptor9 as a dimensional value whose string form is the descriptor's
 * ToLiteralParameter text.
 */
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Dimensional;
using GalrozaOne.Serialization;

namespace GalrozaOne.Core.Values;

[DataContract(Name = "StorageValue")]
[DimensionProperties("storage")]
public partial class StorageValue : AnyValue<StorageDescriptor9>
{
    /// <inheritdoc/>
    public override string StringValue => Value.ToLiteralParameter();

    /// <summary>
    /// A null descriptor still produces a wrapper, since no null check is made.
    /// </summary>
    public static implicit operator StorageValue(StorageDescriptor9 storageDescriptor) => new(storageDescriptor);
}
