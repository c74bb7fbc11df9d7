using System;
using System.Collections.Generic;
using System.Globalization;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Component: the basic entity that is exported from a <see cref="ComponentType"/>, aggregated as a <see cref="ComponentEntry"/>
/// </summary>
/// <seealso cref="IDisplayInformationFileSystem9" />
public class Component : IDisplayInformationFileSystem9
{
    /// <summary>
    /// All fields except the checkpoint flag are fixed at construction; only
    /// HasProductionCheckpoint can change later.
    /// </summary>
    private readonly string _name;
    private readonly IComponentType _componentType;
    private readonly IReadOnlyCollection<EntryPath> _files;
    private readonly EntryPath _entryPath;
    /// <summary>
    /// May be null when no display name was given; GetDisplayInformation passes it through
    /// unchanged.
    /// </summary>
    private readonly string _displayName;
    /// <summary>
    /// Defaults to (null, null) when no icon is given, and that pair is passed through as is.
    /// </summary>
    private readonly (byte[] data, string filename) _icon;
    /// <summary>
    /// Mutable on purpose through the public setter, unlike the other state.
    /// </summary>
    private bool _hasProductionCheckpoint;

    /// <summary>
    /// Initializes a new instance of the <see cref="Component" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="displayName">The display name.</param>
    /// <param name="componentType">Type of the component.</param>
    /// <param name="files">The files.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="hasProductionCheckpoint">if set to <c>true</c> [has production checkpoint].</param>
    public Component(string name, string? displayName = null, IComponentType? componentType = null, IReadOnlyCollection<EntryPath>? files = null, (byte[] Data, string FileName) icon = default, EntryPath? entryPath = null, bool hasProductionCheckpoint = false)
    {
        // Files, componentType and entryPath are kept as given, so they may be null when omitted.
        _name = name;
        _displayName = displayName;
        _componentType = componentType;
        _files = files;
        _icon = icon;
        _entryPath = entryPath;
        // Goes through the property so a subclass sees the same path as later assignments.
        HasProductionCheckpoint = hasProductionCheckpoint;
    }

    /// <summary>
    /// The name of the component, for instance the VM name
    /// </summary>
    public string Name => _name;

    /// <summary>
    /// The type of the component, for instance VM
    /// </summary>
    public IComponentType ComponentType => _componentType;

    /// <summary>
    /// The files within the component, for instance the VM files
    /// </summary>
    public IReadOnlyCollection<EntryPath> Files => _files;

    /// <summary>
    /// The path of the component, if it's a full-file-system path
    /// </summary>
    public EntryPath EntryPath => _entryPath;

    /// <summary>
    /// Name of the component
    /// </summary>
    private string displayName => _displayName;

    /// <summary>
    /// Icon of the component
    /// </summary>
    private (byte[] data, string filename) icon => _icon;

    /// <summary>
    /// The component has a production checkpoint
    /// </summary>
    public bool HasProductionCheckpoint
    {
        // Plain backing-field accessors with no validation or notification.
        get => _hasProductionCheckpoint;
        set => _hasProductionCheckpoint = value;
    }

    /// <summary>
    /// Gets the display information.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="preferredIconSize">Size of the preferred icon.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="cultureInfos">The culture infos.</param>
    public EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
        => new(displayName, icon.data, icon.filename);
}
