/*
 * Tests how ConfigurationStack reads and writes through ordered sources, and how
 * AgentConfiguration parses and edits settings. TextSource serves a configuration text from
 * memory; its Write override does nothing. The cases cover level precedence, a root-level clear
 * filter written and parsed back, a server target with no port, follow-symlinks kept when
 * localhost is hidden, and removal of a path together with its retention rules.
 */
using System.Collections.Generic;
using System.IO;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.IO.FS9;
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
        // Sources are given highest first, so user overrides defaults.
        var stack = ConfigurationStack.FromSources(user, defaults);

        // Retention is set in both sources, and the user's 30 wins. Name is only in defaults, so
        // its value and its reported source both come from there.
        Assert.Equal(30, stack.Get("Backup.Retention", 0).Value);
        Assert.Equal("daily", stack.Get("Backup.Name", "").Value);
        Assert.Same(defaults, stack.Get("Backup.Name", "").Source.ConfigurationSource);

        // Set writes to the top source, user, which from then on shadows the daily value in
        // defaults.
        stack.Set("Backup.Name", "weekly");
        Assert.Equal("weekly", stack.Get("Backup.Name", "").Value);
        Assert.Same(user, stack.Get("Backup.Name", "").Source.ConfigurationSource);
    }

    private static ConfigurationStack Stack(string text) => ConfigurationStack.FromSources(new TextSource("user", text));

    [Fact]
    public void AClearInheritedFilterAtTheRootIsReadBackAsWritten()
    {
        // EntryPath.Absolute() with no parts is the root. Its literal form must parse back to a
        // clear filter whose node has length 0.
        var written = new ConfigurationNodeFilter(EntryPath.Absolute(), null, ConfigurationNodeFilterType.Clear).ToLiteralParameter();

        var filter = Assert.Single(new AgentConfiguration(Stack("Configuration.Node.Filters=" + written + "\n")).Filters);

        Assert.Equal(ConfigurationNodeFilterType.Clear, filter.Type);
        Assert.Equal(0, filter.Node.Length);
    }

    [Fact]
    public void AServerTargetWithAHostAndNoPortIsRead()
    {
        // The setting names a server target with a host and no port; parsing must still yield a
        // ServerBackupTarget with that host.
        var target = Assert.Single(new AgentConfiguration(Stack("Configuration.BackupTargets=main server online main host backup.example.org\n")).BackupTargets.Values);

        var server = Assert.IsType<GalrozaOne.Core.Backup9.BackupTargets.ServerBackupTarget>(target.Target);
        Assert.Equal("backup.example.org", server.ServerUri!.Host);
    }

    [Fact]
    public void FollowSymlinksSetAtANodeStaysWhenLocalhostIsHidden()
    {
        var nas = EntryPath.Absolute("nas");
        var configuration = new AgentConfiguration(Stack(""))
        {
            ShowLocalhost = false,
            FollowSymlinks = new Dictionary<ConfigurationNodePath, ConfigurationNodeBool> { [nas] = new(nas, true) },
        };

        // GetRootNode builds the node tree from the settings. With ShowLocalhost false there is no
        // localhost child, yet nas keeps its FollowSymlinks value of true.
        var root = configuration.GetRootNode(out _);

        Assert.Null(root.TryGetChild("localhost"));
        Assert.True(root.TryGetChild("nas")!.FollowSymlinks?.Value);
    }

    [Fact]
    public void RemovingAPathDropsItsRetentionRules()
    {
        var nas = EntryPath.Absolute("nas");
        // A rule for node nas: remove after 3 days and keep none.
        var written = new ConfigurationNodeRetention(nas, RetentionRule.RemoveAfterDays(3).KeepNone()).ToLiteralParameter();
        var configuration = new AgentConfiguration(Stack("Configuration.Node.Retention=" + written + "\n"));

        // Removing nas must take its retention entry with it, leaving Retention empty.
        configuration.Remove(nas);

        Assert.Empty(configuration.Retention);
    }
}
