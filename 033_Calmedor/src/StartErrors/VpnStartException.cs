using System;
using Calmedor.ComLib;

namespace StartErrors
{
    /// <summary>
    /// The tunnel program could not be started; the error state carries what was run.
    /// </summary>
    internal class VpnStartException : Exception
    {
        private readonly CommandLineParams errorState;

        public VpnStartException(string message, Exception innerException, CommandLineParams errorState) : base(message, innerException)
        {
            this.errorState = errorState;
        }

        public CommandLineParams GetErrorState()
        {
            return errorState;
        }
    }
}
