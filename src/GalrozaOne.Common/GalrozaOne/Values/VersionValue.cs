/*
 * Version wrapper with dimension "v"; the implicit conversion lets a Version stand where a
 * VersionValue is expected.
 */
namespace GalrozaOne.Values;

using System.Runtime.Serialization;
using Dimensional;

[DataContract(Name = "VersionValue")]
[DimensionProperties("v", DimensionProperties.None)]
public partial class VersionValue : AnyValue<Version>
{
    public static implicit operator VersionValue(Version v) => new VersionValue(v);
}
