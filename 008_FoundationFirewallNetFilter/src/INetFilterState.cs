/*
 * Reports whether the NetFilter SDK can currently be used.
 */
namespace Foundation.Firewall.NetFilter
{
    internal interface INetFilterState
    {
        bool IsAvailable { get; }
    }
}
