/*
 * Installs or repairs a network driver chosen by the command line: "install tap DIR" runs
 * tapinstall.exe from DIR, and "install tun MSI" runs msiexec on the given package. Main picks the
 * path, MsiDriver turns an Action into an msiexec switch, and Exec runs each child process hidden,
 * waiting for it and turning failures into an int code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Calmedor.DriverRepair
{
    class Program
    {
        private static string _msiexec;

        static void Main(string[] args)
        {
            _msiexec = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            
            // Needs at least three arguments, such as "install tun C:\pkg.msi", so args[1] and
            // args[2] below always exist.
            if (args.Length == 0 || args[0] != "install" || args.Length <= 2)
            {
                Console.WriteLine("Invalid usage!");
                return;
            }

            switch (args[1])
            {
                case "tap":
                    string hwid = @"root\tap0901";
                    string inf = "OemVista.inf";
                    string dir = args[2];
                    // DIR is also the working directory, so the relative INF name resolves inside
                    // it.
                    Exec(Path.Combine(dir, "tapinstall.exe"), "install " + inf + " " + hwid, dir);
                    break;

                case "tun":
                    string path = args[2];
                    // Uninstall, install, then repair, one after another; each call waits for
                    // msiexec, and exit codes are not checked, so every step runs.
                    MsiDriver(Action.Uninstall, path);
                    MsiDriver(Action.Install, path);
                    MsiDriver(Action.Repair, path);
                    break;

                default:
                    Console.WriteLine("Invalid usage!");
                    break;
            }
        }
        
        private static int MsiDriver(Action action, string installer)
        {
            string actionName;
            
            switch (action)
            {
                case Action.Install:
                    actionName = "/i";
                    break;
                case Action.Repair:
                    actionName = "/fav";
                    break;
                case Action.Uninstall:
                    actionName = "/x";
                    break;
                default:
                    throw new Exception("Unknown msiDriver() action");
            }

            // Quotes keep a package path with spaces as one argument; /passive shows progress
            // without prompts.
            return Exec(_msiexec, actionName + " \"" + installer + "\" /passive");
        }

        /// <summary>
        /// Returns the child's exit code, the native error code if starting fails with a Win32
        /// error, or -1 on timeout or any other exception.
        /// </summary>
        private static int Exec(string prog, string args, string workdir = "")
        {
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = prog;
                    p.StartInfo.Arguments = args;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.WorkingDirectory = workdir;

                    p.Start();
                    // Waits at most 60 seconds; a process still running is then killed.
                    p.WaitForExit(60000);

                    if (!p.HasExited)
                    {
                        p.Kill();
                        return -1;
                    }

                    return p.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception e1)
            {
                Console.WriteLine($"{e1.Message} (#{e1.NativeErrorCode}): {prog} {args}");
                return e1.NativeErrorCode;
            }
            catch (Exception e2)
            {
                Console.WriteLine($"{e2.Message}: {prog} {args}");
                return -1;
            }
        }

        private enum Action : int { Install, Repair, Uninstall }
    }
}
