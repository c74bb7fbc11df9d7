using System.Collections;
using System.Collections.Immutable;
using GalrozaOne.Core.Configuration.Stack;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// A configuration source held in memory: the layer an edition session writes into, in front of the agent's
/// configuration stack. Its values are read before the layers below; enumerated, it gives what was written (a null
/// value for a removed setting), so that saving the session writes the same into the stack.
/// </summary>
public class MemoryConfigurationSource : IConfigurationSource, IConfigurationReader, IConfigurationWriter, IEnumerable<KeyValuePair<string, ImmutableArray<string>?>>
{
    private readonly string _id;
    private readonly Dictionary<string, ImmutableArray<string>?> _values = new();

    public MemoryConfigurationSource(string id)
    {
        _id = id;
    }

    IEnumerable<IConfigurationReader> IConfigurationSource.Readers => [this];

    IConfigurationWriter IConfigurationSource.Writer => this;

    public event EventHandler? ExternalChange;

    void IConfigurationSource.Reload()
    {
    }

    string IConfigurationReader.ID => _id;

    bool IConfigurationReader.IsInherited => false;

    bool IConfigurationReader.TryGet(string key, out ImmutableArray<string>? value)
    {
        lock (_values)
            return _values.TryGetValue(key, out value) && value != null;
    }

    void IConfigurationWriter.Set(string key, IEnumerable<string> value)
    {
        lock (_values)
            _values[key] = value?.ToImmutableArray();
    }

    /// <summary>
    /// Like the file sources, each appended literal stands under a key of its own.
    /// </summary>
    void IConfigurationWriter.Append(string literal)
    {
        lock (_values)
            _values[Guid.NewGuid().ToString()] = ImmutableArray.Create(literal);
    }

    public IEnumerator<KeyValuePair<string, ImmutableArray<string>?>> GetEnumerator()
    {
        lock (_values)
            return _values.ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
