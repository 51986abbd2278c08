namespace Foundation.ExtProc.Hydra
{
    /// <summary>
    /// Implicit values from 0; Auto is the default.
    /// </summary>
    public enum NetworkDevice
    {
        /// <summary>Auto select device type</summary>
        Auto,

        /// <summary>WFP device type required</summary>
        Wfp,

        /// <summary>TunTAP device type required</summary>
        TunTap,
    }
}
