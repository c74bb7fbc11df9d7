/*
 * Checks that BinarySerializer can round-trip a type with no parameterless constructor. A
 * CreateInstance handler supplies the object, and the serialized Name field is read back into that
 * instance.
 */
using System.IO;
using GalrozaOne.Serialization;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class BinarySerializerTests
{
    public class Named
    {
        public Named(string name) => Name = name;

        [Serialize("Name")]
        public string Name;
    }

    [Fact]
    public void ATypeWithoutParameterlessConstructorIsReadIntoTheInstanceACreateInstanceHandlerSupplies()
    {
        var serializer = new BinarySerializer();
        serializer.CreateInstance += (_, e) => e.Instance = new Named(null);
        using var stream = new MemoryStream();
        serializer.Serialize(stream, new Named("a"));
        stream.Position = 0;
        Assert.Equal("a", serializer.Deserialize<Named>(stream).Name);
    }
}
