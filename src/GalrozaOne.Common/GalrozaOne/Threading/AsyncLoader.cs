namespace GalrozaOne.Threading;

/// <summary>
/// A class object designed to load (synchronously provided) value,
/// asynchronously at first use
/// </summary>
public class AsyncLoader<TValue>
{
    private readonly Func<TValue> _func;
    private Fiber _fiber;
    private TValue _value;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncLoader{TValue}"/> class.
    /// </summary>
    /// <param name="func">The function that loads value.</param>
    /// <param name="defaultValue">The default value (returned until value is loaded)</param>
    public AsyncLoader(Func<TValue> func, TValue defaultValue = default)
    {
        _func = func;
        _value = defaultValue;
    }

    /// <summary>
    /// Gets the value.
    /// When asked for first time, starts a fiber that will evaluate value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public TValue Value
    {
        get
        {
            // The first read starts loading; later reads never start a second fiber.
            if (_fiber == null)
                _fiber = StartFiber();
            // Until the fiber has stored its result, readers get the default value passed to the
            // constructor.
            return _value;
        }
    }

    /// <summary>
    /// Starts the fiber, loading the value.
    /// </summary>
    private Fiber StartFiber()
        => Fiber.Start($"AsyncLoader {typeof(TValue).Name}", () =>
            {
                // The value is published only after _func returns; if it throws, the default value
                // stays in place.
                var v = _func();
                _value = v;
            })
            ;
}
