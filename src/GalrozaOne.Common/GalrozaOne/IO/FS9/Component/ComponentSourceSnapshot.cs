using System;
using System.Collections.Generic;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Snapshot of components
/// </summary>
public class ComponentSourceSnapshot
{
    /// <summary>
    /// Released by invoking Dispose; the class itself does not implement IDisposable, so the owner
    /// must call it.
    /// </summary>
    private readonly Action _dispose;
    private readonly IReadOnlyList<ComponentSnapshot> _components;
    /// <summary>
    /// Keyed by component type path; each list is expected to hold snapshots taken from Components.
    /// </summary>
    private readonly IReadOnlyDictionary<EntryPath, IReadOnlyList<ComponentSnapshot>> _componentsByComponentType;
    /// <summary>
    /// Maps one drive path to another; the meaning of key and value comes from whoever builds the
    /// snapshot.
    /// </summary>
    private readonly IReadOnlyDictionary<EntryPath, EntryPath> _drives;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentSourceSnapshot" /> class.
    /// </summary>
    /// <param name="components">The components.</param>
    /// <param name="componentsByComponentType">Component type -> component pairs.</param>
    /// <param name="drives">The drives.</param>
    /// <param name="dispose">The dispose.</param>
    public ComponentSourceSnapshot(IReadOnlyList<ComponentSnapshot> components,
        IReadOnlyDictionary<EntryPath, IReadOnlyList<ComponentSnapshot>> componentsByComponentType,
        IReadOnlyDictionary<EntryPath, EntryPath> drives,
        Action dispose)
    {
        // Collections are stored by reference, so later changes by the caller remain visible
        // through this snapshot.
        _components = components;
        _componentsByComponentType = componentsByComponentType;
        _drives = drives;
        _dispose = dispose;
    }

    /// <summary>
    /// Gets the dispose.
    /// </summary>
    /// <value>
    /// The dispose.
    /// </value>
    public Action Dispose => _dispose;

    /// <summary>
    /// Gets the components.
    /// </summary>
    /// <value>
    /// The components.
    /// </value>
    public IReadOnlyList<ComponentSnapshot> Components => _components;

    /// <summary>
    /// Gets a list of component type path to component pairs
    /// </summary>
    /// <value>
    /// The components by component type.
    /// </value>
    public IReadOnlyDictionary<EntryPath, IReadOnlyList<ComponentSnapshot>> ComponentsByComponentType => _componentsByComponentType;

    /// <summary>
    /// Gets the drives.
    /// </summary>
    /// <value>
    /// The drives.
    /// </value>
    public IReadOnlyDictionary<EntryPath, EntryPath> Drives => _drives;
}
