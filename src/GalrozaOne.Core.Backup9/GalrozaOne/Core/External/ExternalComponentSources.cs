using JetBrains.Annotations;

namespace GalrozaOne.Core.External;

/// <summary>
/// List of instances
/// </summary>
[UsedImplicitly]
public class ExternalComponentSources
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExternalComponentSources" /> class.
    /// </summary>
    /// <param name="instances">The instances.</param>
    public ExternalComponentSources(string[] instances)
    {
        // The caller's array is stored by reference, so later edits to it show through Instances;
        // null is kept as given.
        Instances = instances;
    }

    /// <summary>
    /// Gets or sets the instances.
    /// </summary>
    /// <value>
    /// The instances.
    /// </value>
    public string[] Instances { get; set; }
}
