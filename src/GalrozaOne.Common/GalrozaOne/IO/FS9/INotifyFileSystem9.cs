namespace GalrozaOne.IO.FS9;

using Transactions;
using Security;

/// <summary>
/// Listen reports per path whether monitoring took; StopListen has a per-path overload that returns
/// bool and one for all paths. Pause and Resume act on every listened entry at once.
/// </summary>
public interface INotifyFileSystem9
{
    /// <summary>
    /// Occurs when entry changed.
    /// </summary>
    event EventHandler<NotifyFileSystem9EventArgs> EntryChanged;

    /// <summary>
    /// Adds the listening URI.
    /// </summary>
    /// <param name="anyPath">The any path.</param>
    /// <param name="recursive">if set to <c>true</c> [recursive].</param>
    /// <param name="useQueue">if set to <c>true</c> [use queue].</param>
    /// <returns>
    /// A boolean whether is monitored or not
    /// </returns>
    bool Listen(AnyPath anyPath, bool recursive, bool useQueue = true);

    /// <summary>
    /// Pauses listenning on all entries.
    /// </summary>
    void PauseListen();

    /// <summary>
    /// Stops listening to path.
    /// </summary>
    /// <param name="anyPath">The any path.</param>
    bool StopListen(AnyPath anyPath);

    /// <summary>
    /// Stops listening to all.
    /// </summary>
    void StopListen();

    /// <summary>
    /// Resumes listenning all entries.
    /// </summary>
    void ResumeListen();
}
