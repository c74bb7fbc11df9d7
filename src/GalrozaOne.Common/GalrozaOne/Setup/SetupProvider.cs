/*
 * Base for setup providers. Subclasses supply the update OS identifier and build an
 * UpdateStartInfo from a package path, product, version, options and optional dependency paths. By
 * default the product name is fixed, and the current-user and auto-setup flags are false.
 */
using System.Collections.Immutable;
using GalrozaOne.Information;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.Setup
{
    /// <summary>
    /// Provides operating system-specific tools
    /// </summary>
    public abstract class SetupProvider : ISetupProvider
    {
        public virtual string ProductName => "GalrozaOneBackup";

        public abstract string UpdateOS { get; }

        public virtual bool CurrentUser => false;

        public virtual bool RequiresAutoSetup => false;

        public abstract UpdateStartInfo StartUpdate(EntryPath packagePath, ChannelProduct product, Version version, SetupOptions options = SetupOptions.Manifest, IEnumerable<EntryPath> dependenciesPath = null);
    }
}
