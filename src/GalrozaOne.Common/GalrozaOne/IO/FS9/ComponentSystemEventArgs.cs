namespace GalrozaOne.IO.FS9;

/// <summary>
/// Tells which component system was registered.
/// </summary>
public class ComponentSystemEventArgs : EventArgs
{
    public ComponentSystemEventArgs(IComponentSystem9 componentSystem)
    {
        ComponentSystem = componentSystem;
    }

    public IComponentSystem9 ComponentSystem { get; }
}
