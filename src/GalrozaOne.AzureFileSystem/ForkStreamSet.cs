/*
 * Keeps one stream per fork id, seeded from key/stream pairs; lookups call SeekToBegin on the
 * stored stream before returning it, and CreateStream stores a new TemporaryStream under an id.
 * Dispose goes through LightDispose.DisposeSurrogate, and LightDispose disposes every stored
 * stream and empties the map.
 */
using System.IO;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

[LightDispose]
internal sealed class ForkStreamSet(params (EntryForkID Key, Stream Value)[] values) : IAutoDisposable
{
    /// <summary>
    /// ToDictionary throws if two pairs share a key.
    /// </summary>
    private readonly IDictionary<EntryForkID, Stream> _values = values.ToDictionary(kv => kv.Key, kv => kv.Value);

    public IEnumerable<EntryForkID> GetForkIds()
    {
        return _values.Keys;
    }

    public void LightDispose(bool disposing)
    {
        foreach (var kv in _values)
            kv.Value.Dispose();
        _values.Clear();
    }

    public Stream? GetStream(EntryForkID id)
    {
        _values.TryGetValue(id, out var stream);
        stream?.SeekToBegin();
        return stream;
    }

    public Stream CreateStream(EntryForkID id)
    {
        var stream = new TemporaryStream(UnitsUtility.MiB(1), "EntryStreams");
        _values[id] = stream;
        return stream;
    }

    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
