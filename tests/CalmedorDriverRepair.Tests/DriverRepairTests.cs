using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Runs CalmedorDriverRepair.exe as a user would, with the tapinstall/msiexec stand-ins of stubs/
// placed where a run finds them: in the given folder (tap) and in the working folder (tun, since
// Environment.SystemDirectory is empty under Mono).
public class DriverRepairTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly string _bin = AppDomain.CurrentDomain.BaseDirectory;

    public DriverRepairTests()
    {
        Directory.CreateDirectory(_dir);
        foreach (var tool in new[] { "tapinstall.exe", "msiexec.exe" })
        {
            var target = Path.Combine(_dir, tool);
            File.Copy(Path.Combine(_bin, tool), target);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("chmod", "+x " + target).WaitForExit();
        }
    }

    public void Dispose() => Directory.Delete(_dir, true);

    string Run(params string[] args)
    {
        var info = new ProcessStartInfo(Path.Combine(_bin, "CalmedorDriverRepair.exe"), string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = _dir,
        };
        info.EnvironmentVariables["DRIVER_REPAIR_RECORD"] = Path.Combine(_dir, "record.log");
        using (var process = Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    string[] Recorded() => File.ReadAllLines(Path.Combine(_dir, "record.log"));

    [Fact]
    public void TapRunsTapinstallInTheGivenFolder()
    {
        Run("install", "tap", _dir);

        var call = Recorded()[0].Split('|');
        Assert.Equal("tapinstall", call[0]);
        Assert.Equal(_dir, call[1]);
        Assert.StartsWith("install OemVista.inf root", call[2]);
        Assert.EndsWith("tap0901", call[2]);
    }

    [Fact]
    public void TunUninstallsInstallsAndRepairsInThatOrder()
    {
        Run("install", "tun", "/drivers/wintun.msi");

        Assert.Equal(new[]
        {
            "msiexec|" + _dir + "|/x /drivers/wintun.msi /passive",
            "msiexec|" + _dir + "|/i /drivers/wintun.msi /passive",
            "msiexec|" + _dir + "|/fav /drivers/wintun.msi /passive",
        }, Recorded());
    }

    [Theory]
    [InlineData("")]
    [InlineData("install tap")]
    [InlineData("repair tap /x")]
    [InlineData("install wifi /x")]
    public void OtherArgumentsPrintInvalidUsage(string args)
    {
        Assert.Equal("Invalid usage!", Run(args).Trim());
        Assert.False(File.Exists(Path.Combine(_dir, "record.log")));
    }
}
