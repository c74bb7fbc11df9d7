using GalrozaOne.Events;
using GalrozaOne.Log;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// File System Check options  
    /// </summary>
    public record FileSystemCheckOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FileSystemCheckOptions"/> will fix the issues.
        /// </summary>
        /// <value>
        ///   <c>true</c> if fix; otherwise, <c>false</c>.
        /// </value>
        public bool Fix { get; init; }

        /// <summary>
        /// Gets the directory.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        public EntryPath Directory { get; init; } = EntryPath.Relative();

        /// <summary>
        /// Gets the since date; before this date, metadata is ignored.
        /// </summary>
        /// <value>
        /// The since.
        /// </value>
        public DateTime? Since { get; init; }

        /// <summary>
        /// Gets the now date.
        /// </summary>
        /// <value>
        /// The now.
        /// </value>
        public DateTime? Now { get; init; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>
        /// The flags.
        /// </value>
        public FileSystemCheckFlags Flags { get; init; } = FileSystemCheckFlags.All;

        /// <summary>
        /// Gets the abort delegate.
        /// </summary>
        /// <value>
        /// The abort delegate.
        /// </value>
        public Func<bool>? AbortDelegate { get; init; }

        /// <summary>
        /// Indicates whether the check should be aborted.
        /// </summary>
        /// <returns><c>true</c> if the abort delegate requests it; otherwise, <c>false</c>.</returns>
        public bool Abort() => AbortDelegate?.Invoke() ?? false;

        /// <summary>
        /// Occurs when checking an item.
        /// </summary>
        public event EventHandler<FileSystemFixEventArgs>? Checking;

        /// <summary>
        /// Checkings the specified check file system.
        /// </summary>
        /// <param name="checkFileSystem">The check file system.</param>
        /// <param name="legend">The legend.</param>
        /// <param name="level">The level.</param>
        /// <param name="reason">The reason.</param>
        /// <returns></returns>
        public FileSystemCheck Check(ICheckFileSystem checkFileSystem, FormattableString legend, Log9Level level, FileSystemCheckFlags reason)
        {
            // Handlers receive the options' Fix value as a default and may change it; the value
            // they leave on the event args decides whether this finding is fixed. Checking.Raise
            // is an extension from GalrozaOne.Events, so what it does with no subscribers is defined
            // there.
            var args = Checking.Raise(checkFileSystem, new FileSystemFixEventArgs
            {
                Fix = Fix,
                Level = level,
                Legend = legend,
                Reason = reason,
            });
            // Fixed is taken from the event args after the handlers ran, not from the options, so
            // one handler can skip or force a single fix. Level, Legend and Reason are copied
            // unchanged from the arguments.
            return new FileSystemCheck
            {
                Fixed = args.Fix,
                Level = level,
                Legend = legend,
                Reason = reason
            };
        }
    }
}
