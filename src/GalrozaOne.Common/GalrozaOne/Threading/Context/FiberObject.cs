namespace GalrozaOne.Threading.Context;

/// <summary>
/// A nice abstraction to have a per-fiber object
/// </summary>
public class FiberObject<TInherited> where TInherited : FiberObject<TInherited>, ICloneable, new()
{
    /// <summary>
    /// Context object for this object
    /// </summary>
    public static readonly ContextObject<TInherited> ContextObject = new(() => Fiber.Current.Context);

    /// <summary>
    /// Gets the current object.
    /// </summary>
    /// <value>
    /// The current object.
    /// </value>
    public static TInherited Current
    {
        get
        {
            // Each fiber's context gets its own instance, created with new() on first access and
            // stored for later reads.
            var threadObject = ContextObject.Value;
            if (threadObject == null)
                ContextObject.Value = threadObject = new TInherited();
            return threadObject;
        }
    }
}
