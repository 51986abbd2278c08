namespace Foundation.Rpc
{
    /// <summary>
    /// The events that the callback channel raises; the client proxy forwards the event
    /// subscriptions made on it to this object.
    /// </summary>
    public interface ICallbackEvents
    {
    }
}
