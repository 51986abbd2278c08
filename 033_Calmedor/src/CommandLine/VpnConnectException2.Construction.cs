namespace CommandLine;

using System;
using Calmedor.ComLib;

internal partial class VpnConnectException2
{
    public VpnConnectException2(string message, Exception innerException, CommandLineParams parameters)
        : base(message, innerException)
    {
        this.parameters = parameters;
    }
}
