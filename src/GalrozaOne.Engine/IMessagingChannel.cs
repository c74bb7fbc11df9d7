using GalrozaOne.Remoting;

/// <summary>
/// A messaging client that can also report its state, raise closed and message events, and be
/// disposed.
/// </summary>
internal interface IMessagingChannel : IMessagingClient, IDisposable
{
    bool IsOpen();
    void AddClosedHandler(EventHandler handler);
    void RemoveClosedHandler(EventHandler handler);
    void AddMessageHandler(EventHandler<EventArgs> handler);
    void RemoveMessageHandler(EventHandler<EventArgs> handler);
    bool IsConnected();
    Dictionary<string, object> GetProperties();
}
