namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// Traffic direction, numbered as the driver numbers it.
    /// </summary>
    public enum FilteringRuleDirection : byte
    {
        Any = 0,
        Inbound = 1,
        Outbound = 2,
        Both = 3,
    }
}
