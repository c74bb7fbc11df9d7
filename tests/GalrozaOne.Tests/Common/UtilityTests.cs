using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class UtilityTests
{
    [Fact]
    public void LittleEndianBytesGiveTheirFirstByteAsTheLeastSignificant()
    {
        Assert.Equal(0x0201, new byte[] { 0x01, 0x02 }.LittleEndianToInt64());
    }

}
