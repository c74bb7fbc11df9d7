/*
 * Appends a marker line holding the product version, looked up with a null argument, to a string
 * builder.
 */
using System.Text;
using GalrozaOne.Information;

namespace GalrozaOne.Utility;

public static class StringBuilderExtensions
{
    public static void AppendSymbolMapMarker(this StringBuilder stringBuilder)
    {
        stringBuilder.AppendFormat("⁅v{0}⁆", ProductInformation.Get(null).Version);
        stringBuilder.Append("⁅p23150⁆");
        stringBuilder.AppendLine();
    }
}
