namespace VpnCliWrapper
{
    /// <summary>
    /// The answer of the VPN client's command line to one command: success, the lines it printed,
    /// and the error number of a failure.
    /// </summary>
    internal class CliResponse
    {
        private readonly bool success;
        private readonly string data;
        private readonly int errorCode;

        public CliResponse(bool success, string data, int errorCode)
        {
            this.success = success;
            this.data = data;
            this.errorCode = errorCode;
        }

        public bool IsSuccess()
        {
            return success;
        }

        public string GetData()
        {
            return data;
        }
    }
}
