/*
 * Buffers everything written through Create until disposal. Each fork has a ForkState holding its
 * backing temporary stream, an EntryStream over that stream, and the transaction and identity
 * sources it was opened with. The main fork reuses the base stream, and other forks are made on
 * first request. PutStreamInCache later reads these states in precedence order.
 */
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Cache;

partial class LightCacheFileSystem
{
    private sealed class LightEntryStream : EntryStream
    {
        private readonly Dictionary<EntryForkID, ForkState> _forkStates = [];

        public LightEntryStream(EntryStream entryStream, TransactionSource? transactionSource, IdentitySource? identitySource)
            : base(new TemporaryStream(UnitsUtility.MiB(1), "main"), entryStream.EntryPath, entryStream.Version, EntryForkID.MainData, entryStream.MimeType, entryStream.SerializedType)
        {
            // The main fork is registered at construction, so GetMainFork finds it until disposal
            // clears the states.
            GetForkStates()[EntryForkID.MainData] = CreateForkState(EntryForkID.MainData, InnerStream, transactionSource, identitySource);
        }

        private Dictionary<EntryForkID, ForkState> GetForkStates() => _forkStates;

        protected override void DisposeInnerStream()
        {
            // Each fork's backing stream is disposed and the states are dropped before the base
            // releases its own stream.
            foreach (var forkState in GetForkStates().Values)
                forkState.GetStream().Dispose();
            GetForkStates().Clear();
            base.DisposeInnerStream();
        }

        private ForkState CreateForkState(EntryForkID entryFork, Stream stream, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            var forkState = new ForkState();
            forkState.SetStream(stream);
            // The returned EntryStream wraps the backing stream through StreamRetainer.Retain. It
            // carries this stream's path, version, MIME type and serialized type, together with
            // the fork's ID.
            forkState.SetEntryStream(new EntryStream(StreamRetainer.Retain(stream), EntryPath, Version, entryFork, MimeType, SerializedType));
            forkState.SetTransactionSource(transactionSource);
            forkState.SetIdentitySource(identitySource);
            return forkState;
        }

        private ForkState CreateForkState(EntryForkID entryFork, TransactionSource? transactionSource, IdentitySource? identitySource)
            => CreateForkState(entryFork, new TemporaryStream(UnitsUtility.MiB(1), entryFork.Name), transactionSource, identitySource);

        public ForkState GetMainFork() => GetForkStates()[EntryForkID.MainData];

        public EntryStream GetOrCreateFork(EntryForkID entryFork, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // Repeated requests for a fork return the same EntryStream and keep the sources passed
            // with the first request.
            if (!GetForkStates().TryGetValue(entryFork, out var forkState))
                GetForkStates()[entryFork] = forkState = CreateForkState(entryFork, transactionSource, identitySource);
            return forkState.GetEntryStream();
        }

        /// <summary>
        /// Sorted by ascending fork precedence, so forks are written to the inner stream in that
        /// order.
        /// </summary>
        public IEnumerable<(EntryForkID, ForkState)> GetForksInOrder()
            => GetForkStates().OrderBy(pair => pair.Key.Precedence).Select(pair => (pair.Key, pair.Value));

        /// <summary>
        /// Mutable holder filled by CreateForkState; its fields stay null until the setters run.
        /// </summary>
        public sealed class ForkState
        {
            private Stream _stream = null!;
            private EntryStream _entryStream = null!;
            private TransactionSource? _transactionSource;
            private IdentitySource? _identitySource;

            public Stream GetStream() => _stream;

            public void SetStream(Stream stream) => _stream = stream;

            public EntryStream GetEntryStream() => _entryStream;

            public void SetEntryStream(EntryStream entryStream) => _entryStream = entryStream;

            public TransactionSource? GetTransactionSource() => _transactionSource;

            public void SetTransactionSource(TransactionSource? transactionSource) => _transactionSource = transactionSource;

            public IdentitySource? GetIdentitySource() => _identitySource;

            public void SetIdentitySource(IdentitySource? identitySource) => _identitySource = identitySource;
        }
    }
}
