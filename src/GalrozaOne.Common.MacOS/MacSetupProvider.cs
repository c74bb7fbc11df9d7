/*
 * Starts a macOS update by running installer verbosely on the given package, targeting the root
 * volume and using shell execute; the channel, version, options and mapping arguments are not
 * used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalrozaOne.IO.FS9;
using GalrozaOne.Setup;
using JetBrains.Annotations;

[UsedImplicitly]
sealed class MacSetupProvider : GalrozaOne.Setup.SetupProvider
{
    public override string UpdateOS => "macos";
    public override bool RequiresAutoSetup => true;

    public override UpdateStartInfo StartUpdate(
        EntryPath path,
        GalrozaOne.Information.ChannelProduct channelProduct,
        Version channelVersion,
        SetupOptions options = SetupOptions.Relaunch,
        IEnumerable<EntryPath>? mappingSource = null)
    {
        // Writes a single zero byte to a marker file, creating the file if needed, before the
        // installer command is prepared.
        UnifiedFileSystem9.Local.Write("/tmp/vendor.example/isUpdate", new byte[1], EntryAccess.Write | EntryAccess.Create);
        // installer -verbose -pkg "<pkg>" -target /
        var updateInfo = new ProcessStartInfo
        {
            FileName = "installer",
            Arguments = $""" -verbose -pkg "{path}" -target /""",
            UseShellExecute = true,
        };
        return new UpdateStartInfo(updateInfo, true);
    }
}
