/*
 * Exception type that carries a set of command-line parameters, returned by GetParameters.
 */
namespace CommandLine;

using System;
using Calmedor.ComLib;

internal partial class VpnConnectException2 : Exception
{
    private readonly CommandLineParams parameters;

    public CommandLineParams GetParameters()
    {
        return this.parameters;
    }
}
