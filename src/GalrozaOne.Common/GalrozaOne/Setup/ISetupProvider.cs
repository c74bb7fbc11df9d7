using System;
using System.Collections.Generic;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Process;
using GalrozaOne.Threading;

namespace GalrozaOne.Setup;

/// <summary>
/// Provides setup and update services
/// </summary>
public interface ISetupProvider
{
    /// <summary>
    /// Gets the name of the product.
    /// </summary>
    string ProductName { get; }

    /// <summary>
    /// Gets a value indicating whether setup is for the current user.
    /// </summary>
    bool CurrentUser { get; }

    /// <summary>
    /// Gets a value indicating whether an automatic setup is required.
    /// </summary>
    bool RequiresAutoSetup { get; }

    /// <summary>
    /// Gets the OS name used for updates.
    /// </summary>
    string UpdateOS { get; }

    /// <summary>
    /// Starts an update.
    /// </summary>
    /// <param name="packagePath">The package path.</param>
    /// <param name="product">The product.</param>
    /// <param name="version">The version.</param>
    /// <param name="options">The options.</param>
    /// <param name="dependenciesPath">The dependencies paths.</param>
    /// <returns>Update start information</returns>
    UpdateStartInfo StartUpdate(EntryPath packagePath, ChannelProduct product, Version version, SetupOptions options = SetupOptions.Manifest,
        IEnumerable<EntryPath>? dependenciesPath = null);
}

/// <summary>
/// Situations to handle
/// </summary>
[Flags]
public enum SetupOptions
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,

    /// <summary>
    /// The current user
    /// </summary>
    CurrentUser = 1,

    /// <summary>
    /// Manifest-based (with seasoning), rather than iceCream
    /// </summary>
    Manifest = 2,

    /// <summary>
    /// Trigger relaunch if need be
    /// </summary>
    Relaunch = 4,

    /// <summary>
    /// Default
    /// </summary>
    Default = Manifest,
}
