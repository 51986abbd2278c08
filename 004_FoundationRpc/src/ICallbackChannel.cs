namespace Foundation.Rpc
{
    /// <summary>
    /// The client's end of the duplex channel: the instance that the service calls back on. Its
    /// concrete type also implements the product's callback contract.
    /// </summary>
    public interface ICallbackChannel
    {
    }
}
