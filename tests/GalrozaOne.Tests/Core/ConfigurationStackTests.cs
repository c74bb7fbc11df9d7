using System.IO;
using GalrozaOne.Core.Configuration.Stack;
using Xunit;

namespace GalrozaOne.Tests.Core;

public class ConfigurationStackTests
{
    // a configuration file held in memory
    private sealed class TextSource(string id, string text) : TextConfigurationAccessorSource
    {
        public string Text = text;
        public override string ID => id;
        protected override TextReader OpenRead() => new StringReader(Text);
        protected override void Write() { }
    }

    [Fact]
    public void AValueSetLowerIsReadUnlessAHigherLevelOverridesItAndWritesGoToTheTop()
    {
        var user = new TextSource("user", "Backup.Retention=30\n");
        var defaults = new TextSource("defaults", "Backup.Retention=7\nBackup.Name=daily\n");
        var stack = ConfigurationStack.FromSources(user, defaults);

        Assert.Equal(30, stack.Get("Backup.Retention", 0).Value);
        Assert.Equal("daily", stack.Get("Backup.Name", "").Value);
        Assert.Same(defaults, stack.Get("Backup.Name", "").Source.ConfigurationSource);

        stack.Set("Backup.Name", "weekly");
        Assert.Equal("weekly", stack.Get("Backup.Name", "").Value);
        Assert.Same(user, stack.Get("Backup.Name", "").Source.ConfigurationSource);
    }
}
