using GalrozaOne.Remoting;

/// <summary>
/// A messaging client that can also report its state, raise loaded and exited events, and be
/// disposed.
/// </summary>
internal interface IMessagingChannel : IMessagingClient, IDisposable
{
    bool IsOpen();
    void AddLoadedHandler(EventHandler handler);
    void RemoveLoadedHandler(EventHandler handler);
    void AddExitedHandler(EventHandler<EventArgs> handler);
    void RemoveExitedHandler(EventHandler<EventArgs> handler);
    bool IsConnected();
    Dictionary<string, object> GetProperties();
}
