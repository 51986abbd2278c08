/*
 * Contract for a pluggable check of whether internet access is available.
 */
namespace Foundation.Networking.Internet
{
    public interface IInternetConnectionCheckingStrategy
    {
        bool IsConnectedToInternet { get; }
    }
}
