using System;

namespace Foundation.Common.Diagnostics
{
    /// <summary>
    /// Facts about the computer the program runs on.
    /// </summary>
    public interface IComputerSystem
    {
        /// <summary>
        /// The version of the operating system, e.g. 10.0.19045.
        /// </summary>
        Version OperatingSystemVersion { get; }
    }

    public sealed class ComputerSystem : IComputerSystem
    {
        public Version OperatingSystemVersion => Environment.OSVersion.Version;
    }
}
