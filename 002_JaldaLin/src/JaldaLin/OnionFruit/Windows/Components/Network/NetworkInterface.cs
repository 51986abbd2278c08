namespace JaldaLin.OnionFruit.Windows.Components.Network
{
    /// <summary>
    /// A network adapter whose DNS servers OnionFruit manages
    /// </summary>
    public class NetworkInterface
    {
    }
}
