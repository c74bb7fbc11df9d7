using GalrozaOne.Remoting;

internal sealed partial class SubProcessMessagingClient
{
    /// <summary>
    /// Raised on the first call after the agent sub-process was (re)started.
    /// </summary>
    public event EventHandler Loaded
    {
        add => AddLoadedHandler(value);
        remove => RemoveLoadedHandler(value);
    }

    /// <summary>
    /// Raised when the agent sub-process exits.
    /// </summary>
    public event EventHandler<EventArgs> SubProcessExited
    {
        add => AddExitedHandler(value);
        remove => RemoveExitedHandler(value);
    }

    /// <inheritdoc />
    public IMessage Send(byte origin)
    {
        return Work(mc => mc.Send(origin));
    }

    private void Work(Action<IMessagingClient> client)
    {
        Work<object?>(mc =>
        {
            client(mc);
            return null;
        });
    }
}
