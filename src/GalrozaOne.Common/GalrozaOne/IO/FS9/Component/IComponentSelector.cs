using JetBrains.Annotations;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
///     Selects the component system able to handle a path
/// </summary>
public interface IComponentSelector
{
    /// <summary>
    ///     Tries to find a component system handling the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="componentSystem">The component system.</param>
    /// <param name="fork">The optional fork.</param>
    /// <returns><c>true</c> if a component system handles the path; otherwise, <c>false</c>.</returns>
    bool TryHandle(EntryPath path, out IComponentSystem9 componentSystem, [CanBeNull] EntryForkID? fork = null);
}
