/*
 * Byte-size value whose parser tries unit-suffixed text first, then plain numeric text.
 */
namespace GalrozaOne.Values;

using System.Runtime.Serialization;
using Dimensional;
using Utility;

[DataContract(Name = "SizeValue")]
[DimensionProperties("B", DimensionProperties.AllowBinaryPrefix)]
public partial class SizeValue : NumericValue<long>
{
    public static implicit operator SizeValue(long v) => new SizeValue(v);

    public static new SizeValue? TryParse(string s)
    {
        var size = UnitsUtility.ParseBytes(s);
        if (size != null)
        {
            return new SizeValue(size.Value);
        }

        // Reached when ParseBytes gives null; the numeric result is cast to SizeValue, and either
        // step may give null.
        return NumericValue<long>.TryParse(s)?.TryCast<SizeValue>();
    }

    public static new SizeValue Parse(string s)
    {
        var size = TryParse(s);
        if (size == null)
        {
            // Parse turns a null TryParse result into a FormatException with no message.
            throw new FormatException();
        }

        return size;
    }
}
