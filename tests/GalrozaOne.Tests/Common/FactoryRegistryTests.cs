/*
 * Checks that OneFactory resolves implementations from both the common and the platform libraries.
 * Also checks that MemberAccessor.CollectByName keys members by the Name of any attribute
 * implementing INamingAttribute.
 */
using System;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.MetaAssembly.Utility;
using GalrozaOne.Security;
using GalrozaOne.Linux.Security;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class FactoryRegistryTests
{
    [Fact]
    public void OneFactoryFindsCommonAndPlatformFactories()
    {
        using var factory = new OneFactory();
        Assert.IsType<RandomGenerator>(factory.Get<IRandomGenerator>());
        Assert.IsType<NoFirewallProvider>(factory.Get<IFirewallProvider>());
    }

    [AttributeUsage(AttributeTargets.Property)]
    private sealed class ColumnAttribute : Attribute, INamingAttribute
    {
        public string? Name { get; set; }
    }

    private sealed class Row
    {
        /// <summary>
        /// The accessor is keyed by the attribute's Name, size, not by the property name Length.
        /// </summary>
        [Column(Name = "size")]
        public long Length { get; set; }
    }

    [Fact]
    public void CollectByNameWithItsDefaultFlagsFindsTheNamedMembers()
    {
        var accessors = MemberAccessor.CollectByName<ColumnAttribute>(typeof(Row));
        Assert.Equal(["size"], accessors.Keys);
    }
}
