using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Serialization;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// An entry within a <see cref="ComponentType"/>
/// </summary>
/// <seealso cref="EntryPath" />
[NotSerializable]
public class ComponentEntry : EntryPath
{
    /// <summary>
    /// Component data is stored beside the path, while the base EntryPath holds the path itself.
    /// </summary>
    private readonly IComponentSource _componentSource;
    private readonly string _componentName;
    private readonly IComponentType _componentType;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentEntry" /> class.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="componentSource">The component source.</param>
    /// <param name="componentType">The type of the component.</param>
    /// <param name="componentName">Name of the component.</param>
    /// <param name="componentFiles">The component files.</param>
    public ComponentEntry(EntryPath entry, IComponentSource? componentSource = null, IComponentType? componentType = null, string? componentName = null, IReadOnlyCollection<EntryPath>? componentFiles = null) : base(entry)
    {
        // The componentFiles argument is accepted but not stored, so it is not available from this
        // entry.
        _componentSource = componentSource;
        // Null when the entry stands for a component type rather than a single component.
        _componentName = componentName;
        _componentType = componentType;
    }

    /// <summary>
    /// Gets the name of the component.
    /// </summary>
    /// <value>
    /// The name of the component.
    /// </value>
    public string ComponentName => _componentName;

    /// <summary>
    /// Gets the component source.
    /// </summary>
    /// <value>
    /// The component source.
    /// </value>
    public IComponentSource ComponentSource => _componentSource;

    /// <summary>
    /// Gets the type of the component.
    /// </summary>
    /// <value>
    /// The type of the component.
    /// </value>
    public IComponentType ComponentType => _componentType;

    /// <summary>
    /// Gets the components.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<ComponentEntry> GetComponents()
        => ComponentType.EnumerateComponents(this)
            .Select(component => new ComponentEntry(this / component.Name, ComponentSource, ComponentType, component.Name, component.Files));
}
