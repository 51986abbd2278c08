// Stand-in for the Windows programs tapinstall.exe and msiexec.exe (one source, built as each).
// It installs nothing: it appends its name, working folder and arguments as one line to the file
// that DRIVER_REPAIR_RECORD names (else calls.log in the working folder) and exits 0.
using System;
using System.IO;
using System.Reflection;

static class RecordArguments
{
    static int Main(string[] args)
    {
        var record = Environment.GetEnvironmentVariable("DRIVER_REPAIR_RECORD");
        if (string.IsNullOrEmpty(record))
            record = Path.Combine(Environment.CurrentDirectory, "calls.log");
        var name = Assembly.GetEntryAssembly().GetName().Name;
        File.AppendAllText(record, name + "|" + Environment.CurrentDirectory + "|" + string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
