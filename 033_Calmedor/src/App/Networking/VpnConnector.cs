/*
 * Ensures a virtual network adapter of the chosen kind exists by running tapinstall.exe from the
 * working directory, first to list adapters by hardware id and then, if none is found, to create
 * one. Run wraps any failure in VpnConnectException2 together with a DriverInstaller.exe command
 * line built from the constructor's install arguments. RunInstallTool stores each run's output in
 * shared fields, which the caller must read before starting the next run.
 */
using Calmedor.Common;
using Calmedor.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Calmedor.ComLib;
using CommandLine;
using Logging;

namespace App.Networking
{
	internal class VpnConnector
	{
		private readonly ILogger _log;
		private readonly string _workingDir;
		private readonly string _arguments;
		private readonly string _installFileName;
		private readonly string _hardwareId;
		private readonly string _driverName;
		/// <summary>
		/// Hold the text of the most recent tool run only; every RunInstallTool call overwrites
		/// both fields.
		/// </summary>
		private string _standardOutput;
		private string _standardError;

		/// <summary>
		/// Chooses the hardware id, catalog name and installer arguments by adapter kind; for any
		/// other kind these fields stay null.
		/// </summary>
		public VpnConnector(OpenVpnAdapter adapter, string workingDir, string appDir)
		{
			_log = LoggerFactory.Get(GetType().ToString());

			if (appDir == null) throw new ArgumentNullException("appDir");
			_workingDir = workingDir ?? throw new ArgumentNullException(nameof(workingDir));

			_installFileName = Path.Combine(_workingDir, "tapinstall.exe");

			if (adapter == OpenVpnAdapter.Tap)
			{
				_hardwareId = "tap0901";
				_driverName = @"OAS\tap0901.cat";

				string architecture = Environment.Is64BitOperatingSystem ? "X64" : "X86";
				string osFolder = OSVersionHelper.IsWindows10OrGreater ? "win10" : "win7";

				// For example, on 64-bit Windows 10 this gives appDir\driver\win10\X64.
				string driverPath = Path.Combine(appDir, @"driver\" + osFolder + @"\" + architecture);

				_arguments = "install-tap \"" + driverPath + "\"";
			}
			else if (adapter == OpenVpnAdapter.Tun)
			{
				_hardwareId = "wintun";
				_driverName = @"OAS\wintun.cat";

				var driverPath = Path.Combine(appDir, Environment.Is64BitOperatingSystem ? @"driver\X64" : @"driver\X86");

				_arguments = "install-wintun \"" + driverPath + "\"";
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// On failure, the thrown exception carries DriverInstaller.exe from the executing
		/// assembly's folder, with the install arguments and working directory.
		/// </summary>
		public void Run()
		{
			try
			{
				InstallDeviceDriver();
			}
			catch (Exception ex)
			{
				throw new VpnConnectException2(ex.Message, ex, new CommandLineParams
				{
					FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DriverInstaller.exe"),
					Args = _arguments,
					WorkingDirectory = _workingDir
				});
			}
		}

		/// <summary>
		/// Makes at most two passes: list, stop if found, otherwise try creating up to twice.
		/// Trace: pass one finds none and creates an adapter; pass two lists it and succeeds. If
		/// pass two still finds none, it creates again but never lists, so the method throws.
		/// </summary>
		private void InstallDeviceDriver()
		{
			bool found = false;
			int attempts = 2;

			while (attempts-- > 0)
			{
				var adapterIds = new List<string>();

				_log.Info("Looking for " + _driverName + " adapter...");
				var listProcess = RunInstallTool("list --hwid " + _hardwareId);
				LogStandardError(listProcess, "tapinstall.exe");

				if (listProcess.ExitCode != 0)
				{
					_log.Error(string.Format("Listing adapters failed with exit code {0}.", listProcess.ExitCode), null);
					// A listing failure ends the search and leads straight to the exception below.
					break;
				}

				var outputReader = new StringReader(_standardOutput);
				while (outputReader.Peek() >= 0)
				{
					var line = outputReader.ReadLine();
					if (string.IsNullOrEmpty(line))
						continue;

					// Keeps the first 38 characters, the length of a GUID in braces, to compare
					// with network interface ids.
					adapterIds.Add(line.Substring(0, 38));
				}

				// An adapter counts only when its id also appears in the list from GetAllNetworkInterfaces, not
				// just in the tool's output.
				var count = LoggingHelper.GetAllNetworkInterfaces().Count(i => adapterIds.Contains(i.Id));
				if (count > 0)
				{
					found = true;
					_log.Info(string.Format("{0} adapters found: {1}", _driverName, count));
					break;
				}

				_log.Info("No " + _driverName + " adapter found");

				int createAttempts = 2;

				while (createAttempts-- > 0)
				{
					_log.Info("Creating " + _driverName + " adapter...");
					var createProcess = RunInstallTool("create --hwid " + _hardwareId);
					LogStandardError(createProcess, "tapinstall.exe");

					if (createProcess.ExitCode != 0)
					{
						_log.Error(string.Format("Creating {0} adapter failed with exit code {1}.", _driverName, createProcess.ExitCode), null);
						// Retries creation; if both tries fail, control falls to the next outer
						// pass.
						continue;
					}

					// This id is only logged; success is judged by the next listing.
					var adapterId = _standardOutput.Substring(0, 38);
					_log.Info(_driverName + " adapter created: " + adapterId + ".");
					break;
				}
			}

			if (!found)
				throw new Exception("No " + _driverName + " adapter found");
		}

		private Process RunInstallTool(string arguments)
		{
			var process = new Process();
			var startInfo = new ProcessStartInfo(_installFileName, arguments) { CreateNoWindow = true };
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.StandardOutputEncoding = Encoding.UTF8;
			startInfo.StandardErrorEncoding = Encoding.UTF8;
			process.StartInfo = startInfo;
			process.Start();
			// Both streams are drained while the tool runs, before waiting for it to exit.
			var errorTask = process.StandardError.ReadToEndAsync();
			_standardOutput = process.StandardOutput.ReadToEnd();
			// Blocks until standard error has been read to its end.
			_standardError = errorTask.Result;
			process.WaitForExit();
			return process;
		}

		private void LogStandardError(Process process, string prefix)
		{
			// Each line from the last run's standard error is logged as a separate error entry.
			var errorReader = new StringReader(_standardError);
			while (errorReader.Peek() >= 0)
			{
				_log.Error(prefix + ": " + errorReader.ReadLine(), null);
			}
		}
	}

}
