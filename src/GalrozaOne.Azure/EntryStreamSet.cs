/// <summary>
/// Holds one stream per fork ID, filled either from pairs given at construction or by CreateStream.
/// GetStream rewinds a stored stream before returning it. Disposal disposes every stored stream and
/// empties the set.
/// </summary>
[GalrozaOne.Aspect.LightDispose]
internal sealed class EntryStreamSet : GalrozaOne.IAutoDisposable, System.IDisposable
{
    private readonly System.Collections.Generic.IDictionary<GalrozaOne.IO.FS9.EntryForkID, System.IO.Stream> streams;
    public EntryStreamSet(params System.ValueTuple<GalrozaOne.IO.FS9.EntryForkID, System.IO.Stream>[] forkStreams)
    {
        // ToDictionary throws ArgumentException if two pairs share a fork ID.
        streams = System.Linq.Enumerable.ToDictionary<System.ValueTuple<GalrozaOne.IO.FS9.EntryForkID, System.IO.Stream>, GalrozaOne.IO.FS9.EntryForkID, System.IO.Stream>(forkStreams, forkStream => forkStream.Item1, forkStream => forkStream.Item2);
    }

    public System.Collections.Generic.IEnumerable<GalrozaOne.IO.FS9.EntryForkID> GetForkIds()
    {
        return streams.Keys;
    }

    public void LightDispose(bool disposing)
    {
        foreach (System.Collections.Generic.KeyValuePair<GalrozaOne.IO.FS9.EntryForkID, System.IO.Stream> entry in streams)
        {
            entry.Value.Dispose();
        }

        // Clearing after disposal means later GetStream calls return null instead of a disposed
        // stream.
        streams.Clear();
    }

    public System.IO.Stream GetStream(GalrozaOne.IO.FS9.EntryForkID forkId)
    {
        System.IO.Stream stream;
        // An unknown fork ID gives null; a found stream is rewound, and callers share that same
        // instance and its position.
        streams.TryGetValue(forkId, out stream);
        if (stream != null)
        {
            GalrozaOne.Utility.StreamExtensions.SeekToBegin(stream);
        }

        return stream;
    }

    public System.IO.Stream CreateStream(GalrozaOne.IO.FS9.EntryForkID forkId)
    {
        GalrozaOne.IO.TemporaryStream stream = new GalrozaOne.IO.TemporaryStream(GalrozaOne.Utility.UnitsUtility.MiB(1), "EntryStreams");
        // Replaces any stream already stored for this fork.
        streams[forkId] = stream;
        return stream;
    }

    public void Dispose()
    {
        GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
