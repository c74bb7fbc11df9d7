/*
 * Checks little-endian byte decoding, and that XML escaping of text containing an equals sign and
 * a tab parses back unchanged.
 */
using System.Xml.Linq;
using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class UtilityTests
{
    [Fact]
    public void LittleEndianBytesGiveTheirFirstByteAsTheLeastSignificant()
    {
        // The first byte is the low one: 0x01 + 0x02 × 256 = 0x0201.
        Assert.Equal(0x0201, new byte[] { 0x01, 0x02 }.LittleEndianToInt64());
    }

    [Fact]
    public void AnXmlEscapedTextIsReadBackWholeByAnXmlParser()
    {
        Assert.Equal("a=\tb", XElement.Parse($"<text>{StringEscaping.Xml.Escape("a=\tb")}</text>").Value);
    }
}
