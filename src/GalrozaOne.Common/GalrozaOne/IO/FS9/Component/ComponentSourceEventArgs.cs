using System;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Component source event arguments
/// </summary>
public class ComponentSourceEventArgs : EventArgs
{
    /// <summary>
    /// Fixed at construction so every handler of one event sees the same source.
    /// </summary>
    private readonly IComponentSource _componentSource;

    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentSourceEventArgs"/> class.
    /// </summary>
    /// <param name="componentSource">The component source.</param>
    public ComponentSourceEventArgs(IComponentSource componentSource)
    {
        _componentSource = componentSource;
    }

    /// <summary>
    /// Gets the component source.
    /// </summary>
    /// <value>
    /// The component source.
    /// </value>
    public IComponentSource ComponentSource => _componentSource;
}
