using GalrozaOne.Remoting;

internal sealed partial class SubProcessMessagingClient
{
    /// <summary>
    /// Raised on the first call after the agent sub-process was (re)started.
    /// </summary>
    public event EventHandler Loaded
    {
        add => AddClosedHandler(value);
        remove => RemoveClosedHandler(value);
    }

    /// <summary>
    /// Raised when the agent sub-process exits.
    /// </summary>
    public event EventHandler<EventArgs> SubProcessExited
    {
        add => AddMessageHandler(value);
        remove => RemoveMessageHandler(value);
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
