using GalrozaOne.Threading;

namespace GalrozaOne.Partial;

/// <summary>
/// Loads a value over a tree of keys in the background, through an <see cref="ILoader{TKey,TValue}"/>: the value of
/// each key, from the root key down its sub keys, is combined into <see cref="Value"/>, which can be read while the
/// load runs (a partial value) and is the default value until the first key is loaded.
/// </summary>
public sealed class PartialLoader<TKey, TValue>
{
    private readonly ILoader<TKey, TValue> _loader;
    private readonly object _valueLock = new();
    private readonly object _loadLock = new();
    private int _generation;
    private TValue _value;
    private bool _hasValue;

    public PartialLoader(ILoader<TKey, TValue> loader)
    {
        _loader = loader;
    }

    /// <summary>
    /// The value combined so far (default until a key is loaded).
    /// </summary>
    public TValue Value
    {
        get
        {
            lock (_valueLock)
                return _value;
        }
    }

    /// <summary>
    /// Starts a new load from the root key; a load already running stops at its next key.
    /// </summary>
    public void StartLoad()
    {
        int generation;
        lock (_valueLock)
        {
            generation = ++_generation;
            _value = default;
            _hasValue = false;
        }
        Fiber.Start("PartialLoader", () => Load(generation));
    }

    private bool IsCurrent(int generation) => Volatile.Read(ref _generation) == generation;

    private void Load(int generation)
    {
        // one load at a time: a newer one waits until the older one has seen that it is no longer current
        lock (_loadLock)
        {
            if (!IsCurrent(generation))
                return;
            _loader.Reset();
            var pending = new Stack<TKey>();
            pending.Push(_loader.RootKey);
            while (pending.Count > 0)
            {
                if (!IsCurrent(generation))
                    return;
                var key = pending.Pop();
                var value = _loader.GetValue(key);
                lock (_valueLock)
                {
                    if (_generation != generation)
                        return;
                    _value = _hasValue ? _loader.Combine(_value, value) : value;
                    _hasValue = true;
                }
                foreach (var subKey in _loader.GetSubKeys(key))
                    pending.Push(subKey);
            }
        }
    }
}
