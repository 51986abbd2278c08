using Calmedor.ComLib;

namespace EntryModel
{
    /// <summary>
    /// What a RAS phonebook entry of the service is made from: its name, protocol, redial
    /// settings and authentication options.
    /// </summary>
    internal class DialEntry
    {
        private string entryName;

        public VpnProtocol VpnProtocol { get; private set; }

        public int RedialCount { get; private set; }

        public int RedialPause { get; private set; }

        public OptionModel.DialOptions Options { get; private set; }

        public string GetName()
        {
            return entryName;
        }

        public void SetEntryName(string name)
        {
            entryName = name;
        }

        public VpnProtocol GetProtocol()
        {
            return VpnProtocol;
        }

        public void SetProtocol(VpnProtocol protocol)
        {
            VpnProtocol = protocol;
        }

        /// <summary>Seconds between redials.</summary>
        public void SetOption(int redialPause)
        {
            RedialPause = redialPause;
        }

        public void SetRetries(int redialCount)
        {
            RedialCount = redialCount;
        }

        public void AddOption(OptionModel.DialOptions options)
        {
            Options = options;
        }
    }
}
