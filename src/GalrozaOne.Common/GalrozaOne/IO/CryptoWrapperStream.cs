namespace GalrozaOne.IO
{
    /// <summary>
    /// WrapperStream that keeps reference of an object:
    /// when closed it is disposed of
    /// </summary>
    public class CryptoWrapperStream : WrapperStream
    {
        /// <summary>
        /// The disposable.
        /// </summary>
        private IDisposable? _disposable;

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoWrapperStream" /> class.
        /// </summary>
        /// <param name="backgroundStream">The background stream.</param>
        /// <param name="disposable">The disposable.</param>
        public CryptoWrapperStream(Stream backgroundStream, IDisposable? disposable) : base(backgroundStream) =>
            _disposable = disposable;

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream" /> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The wrapped stream is released first, then the object kept alongside it.
            base.Dispose(disposing);
            // On finalization the kept object is left alone, as it may already be collected.
            if (!disposing)
                return;
            if (_disposable == null)
                return;
            _disposable.Dispose();
            // Cleared so a second dispose does nothing.
            _disposable = null;
        }
    }
}
