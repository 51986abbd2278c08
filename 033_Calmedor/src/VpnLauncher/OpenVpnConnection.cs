using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using Calmedor.ComLib;
using Calmedor.Common;
using Calmedor.Common.Logging;
using Calmedor.VpnLib;
using CommandLine;
using Routing;
using StringTable;
using Telnet;
using Calmedor.VpnLib.Vpn;
using AdapterData;
using VpnConnections;
using VpnNetworkTools;
using ConnectionSettings = VpnSettings.ConnectionSettings;
using LogLevel = VpnNetworkTools.LogLevel;

namespace VpnLauncher
{
	partial class OpenVpnConnection : VpnConnectionBase
	{
		static readonly Random random;
		ManagementClient managementClient;
		string adapterId;
		DisconnectReason? disconnectReason;
		bool processStarted;
		Process vpnProcess;
		bool restartOnExit;
		readonly TapAdapterInstaller tapInstaller;
		static string vpnExecutablePath;
		static readonly string[] deviceOpenedPatterns;

		static OpenVpnConnection()
		{
			random = new Random();
			deviceOpenedPatterns = new[] { ResourceStrings.GetString(20108), ResourceStrings.GetString(20142) };
		}

		internal void Connect(ConnectionSettings settings)
		{
			ConnectionContext context = new ConnectionContext();
			context.Owner = this;
			context.Configuration = settings;
			if (context.Configuration == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(12870));
			}
			disconnectReason = null;
			SetState(ConnectionState.Connecting);
			processStarted = false;
			restartOnExit = false;
			string baseDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ResourceStrings.GetString(8722));
			string platformDirectory = Path.Combine(baseDirectory, Environment.Is64BitOperatingSystem ? ResourceStrings.GetString(9322) : ResourceStrings.GetString(9312));
			vpnExecutablePath = Path.Combine(platformDirectory, ResourceStrings.GetString(20226));
			new VpnConnector(context.Configuration.GetConfiguration().Adapter, platformDirectory, Path.Combine(baseDirectory, ResourceStrings.GetString(5892))).Run();
			adapterId = null;
			if (Connection.LanneTec.GetState() == FilterAction.VpnConnected)
			{
				Connection.LanneTec.VpnDisconnected(Connection.RemoteAddress);
			}
			if (StopIfDisconnectRequested())
			{
				return;
			}
			context.ManagementPort = LocalPorts.GetFreePort();
			context.AuthFilePath = Path.GetTempFileName();
			File.WriteAllLines(context.AuthFilePath, new[] { context.Configuration.GetCredentials().UserName, context.Configuration.GetCredentials().Password });
			context.ConfigPath = Path.GetTempFileName();
			context.LogFilePath = Path.GetTempFileName();
			context.ManagementSecret = Guid.NewGuid().ToString();
			File.WriteAllText(context.LogFilePath, context.ManagementSecret);
			OpenVpnConfiguration configuration = context.Configuration.GetConfiguration();
			context.ConfigLines = configuration.Configuration.Split(new[] { ResourceStrings.GetString(20252) }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
			int port = configuration.ChooseRandomPort ? random.Next(configuration.PortRange.Item1, configuration.PortRange.Item2) : configuration.PortRange.Item1;
			Action<string, string> addLine = new Action<string, string>(context.AddConfigLine);
			addLine(ResourceStrings.GetString(20258), null);
			addLine(ResourceStrings.GetString(20300), string.Format(ResourceStrings.GetString(20324), IPAddress.Loopback, context.ManagementPort, context.LogFilePath.Replace(ResourceStrings.GetString(4762), ResourceStrings.GetString(20354))));
			addLine(ResourceStrings.GetString(20362), context.AuthFilePath.Replace(ResourceStrings.GetString(4762), ResourceStrings.GetString(20354)));
			addLine(ResourceStrings.GetString(20394), null);
			addLine(ResourceStrings.GetString(20422), configuration.Protocol == OpenVpnProtocol.Udp ? ResourceStrings.GetString(20436) : ResourceStrings.GetString(20446));
			addLine(ResourceStrings.GetString(20456), string.Format(ResourceStrings.GetString(20472), context.Configuration.GetHostname(), port));
			addLine(ResourceStrings.GetString(20490), ResourceStrings.GetString(20516));
			addLine(ResourceStrings.GetString(20562), ResourceStrings.GetString(20584));
			addLine(ResourceStrings.GetString(20592), ResourceStrings.GetString(20616));
			if (configuration.Adapter == OpenVpnAdapter.Tap)
			{
				addLine(ResourceStrings.GetString(20634), ResourceStrings.GetString(19364));
			}
			context.IsReady = false;
			if (context.Configuration.GetSplitTunnelMode() != SplitTunnelMode.None)
			{
				addLine(ResourceStrings.GetString(20666), ResourceStrings.GetString(20702));
				context.IsReady = true;
			}
			context.ConfigLines.RemoveAll(line => line.StartsWith(ResourceStrings.GetString(30348), StringComparison.OrdinalIgnoreCase));
			context.RouteAddresses = context.Configuration.GetExcludedAddresses();
			context.DnsAddresses = context.Configuration.GetDnsServers();
			if (!context.RouteAddresses.IsEmptyOrWithNulls() || !context.DnsAddresses.IsEmptyOrWithNulls())
			{
				addLine(ResourceStrings.GetString(20490), ResourceStrings.GetString(20714));
			}
			File.WriteAllLines(context.ConfigPath, context.ConfigLines);
			context.VpnProcess = new Process();
			context.VpnProcess.StartInfo = new ProcessStartInfo(vpnExecutablePath, Path.GetFullPath(context.ConfigPath))
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8,
			};
			context.VpnProcess.Exited += new EventHandler(context.OnProcessExited);
			context.VpnProcess.EnableRaisingEvents = true;
			context.VpnProcess.OutputDataReceived += new DataReceivedEventHandler(OnOutputDataReceived);
			context.VpnProcess.ErrorDataReceived += new DataReceivedEventHandler(OnErrorDataReceived);
			if (StopIfDisconnectRequested())
			{
				context.ReleaseProcessAndFiles();
				return;
			}
			GetLogger().Debug(ResourceStrings.GetString(20758) + context.VpnProcess.StartInfo.FileName);
			try
			{
				context.VpnProcess.Start();
			}
			catch
			{
				context.ReleaseProcessAndFiles();
				throw;
			}
			vpnProcess = context.VpnProcess;
			processStarted = true;
			context.VpnProcess.BeginOutputReadLine();
			context.VpnProcess.BeginErrorReadLine();
			Task.Factory.StartNew(new Action(context.RunManagement), TaskCreationOptions.LongRunning);
		}

		public override void SetActive(bool active)
		{
			if (GetState() == ConnectionState.Disconnected)
			{
				return;
			}
			Disconnect(DisconnectReason.User, !active);
			if (!processStarted)
			{
				RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected)
				{
					DisconnectReason = DisconnectReason.User
				});
			}
		}

		bool StopIfDisconnectRequested()
		{
			if (!disconnectReason.HasValue)
			{
				return false;
			}
			StopVpnProcess();
			return true;
		}

		void StopVpnProcess()
		{
			GetLogger().Debug(ResourceStrings.GetString(20810));
			try
			{
				if (managementClient == null || !managementClient.IsConnected() || !managementClient.SendCommand(ResourceStrings.GetString(20876)))
				{
					throw new Exception(ResourceStrings.GetString(20908));
				}
				GetLogger().Debug(ResourceStrings.GetString(20976));
			}
			catch (Exception exception)
			{
				GetLogger().Error(ResourceStrings.GetString(21058), exception);
				try
				{
					GetLogger().Debug(ResourceStrings.GetString(21102));
					Process process = vpnProcess;
					if (process != null)
					{
						process.Kill();
					}
					GetLogger().Debug(ResourceStrings.GetString(21168));
				}
				catch (Exception killException)
				{
					GetLogger().Error(ResourceStrings.GetString(21250), killException);
				}
			}
		}

		public override VpnProtocol Protocol => VpnProtocol.OpenVpn;

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
			{
				return;
			}
			SafeRunner.Catch(new Action(Shutdown));
		}

		void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(e.Data))
			{
				return;
			}
			GetLogger().ErrorWithSentry(ResourceStrings.GetString(21286) + e.Data, null, null, null);
		}

		void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(e.Data))
			{
				return;
			}
			DeviceLineMatcher matcher = new DeviceLineMatcher();
			matcher.Line = e.Data;
			if (matcher.Line.StartsWith(ResourceStrings.GetString(21310)))
			{
				return;
			}
			GetLogger().Debug(ResourceStrings.GetString(21286) + matcher.Line);
			if (e.Data.Contains(ResourceStrings.GetString(21336)))
			{
				Disconnect(DisconnectReason.AuthFailed);
				return;
			}
			string pattern = deviceOpenedPatterns.FirstOrDefault(new Func<string, bool>(matcher.ContainsDevicePattern));
			if (pattern == null)
			{
				return;
			}
			int startIndex = pattern.Length;
			int length = matcher.Line.LastIndexOf(ResourceStrings.GetString(21426), StringComparison.OrdinalIgnoreCase) - startIndex;
			if (length <= 0)
			{
				return;
			}
			try
			{
				string adapterName = matcher.Line.Substring(startIndex, length);
				GetLogger().Debug(ResourceStrings.GetString(21446) + adapterName + ResourceStrings.GetString(21510));
				NetworkAdapter adapter = new NetworkAdapter(adapterName);
				adapterId = adapter.Id;
				GetLogger().Debug(ResourceStrings.GetString(21522) + adapterName + ResourceStrings.GetString(21556) + adapterId);
				adapter.RenewDhcpLease();
			}
			catch (Exception exception)
			{
				GetLogger().ErrorWithSentry(ResourceStrings.GetString(21572), exception, null, null);
				Disconnect(DisconnectReason.Exception);
			}
		}

		void Disconnect(DisconnectReason reason, bool notify = false)
		{
			GetLogger().Debug(string.Format(ResourceStrings.GetString(14186), reason));
			disconnectReason = reason;
			if (notify)
			{
				RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnecting));
			}
			StopVpnProcess();
		}

		static int? GetAdapterIndex()
		{
			ProcessStartOutput output = ProcessHelper.Start(vpnExecutablePath, ResourceStrings.GetString(21628), null);
			if (output.Exception != null)
			{
				throw new Exception(string.Format(ResourceStrings.GetString(21660), output.Exception));
			}
			if (output.ExitCode != 0)
			{
				throw new Exception(string.Format(ResourceStrings.GetString(21770), output.ExitCode));
			}
			try
			{
				return ParseAdapterIndex(output.Output);
			}
			catch (Exception)
			{
				throw new Exception(string.Concat(ResourceStrings.GetString(21900), output.Output));
			}
		}

		internal static int? ParseAdapterIndex(object output)
		{
			string text = ((string)output).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(token => token.StartsWith(ResourceStrings.GetString(22006)));
			return (text != null) ? new int?(Convert.ToInt32(text.Replace(ResourceStrings.GetString(22006), null))) : default(int?);
		}

		void Shutdown()
		{
			SetActive(false);
		}

		static string RemoveLineBreaks(string value)
		{
			return value?.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}

		sealed class ConnectionContext
		{
			public List<string> ConfigLines;
			public Process VpnProcess;
			public OpenVpnConnection Owner;
			public string ConfigPath;
			public string AuthFilePath;
			public string LogFilePath;
			public ConnectionSettings Configuration;
			public int ManagementPort;
			public string ManagementSecret;
			public bool IsReady;
			public IPAddress[] RouteAddresses;
			public IPAddress[] DnsAddresses;

			internal void AddConfigLine(string key, string value)
			{
				PrefixMatcher matcher = new PrefixMatcher();
				matcher.Prefix = key;
				ConfigLines.RemoveAll(new Predicate<string>(matcher.MatchesPrefix));
				ConfigLines.Add(string.Concat(matcher.Prefix, ResourceStrings.GetString(9360), value).Trim());
			}

			/// <summary>
			/// Disposes the VPN process and deletes its temp files, the one with the plain-text
			/// credentials included.
			/// </summary>
			internal void ReleaseProcessAndFiles()
			{
				VpnProcess.Dispose();
				IOHelper.SafeDelete(ConfigPath);
				IOHelper.SafeDelete(AuthFilePath);
				IOHelper.SafeDelete(LogFilePath);
			}

			internal void OnProcessExited(object sender, EventArgs e)
			{
				VpnProcess.OutputDataReceived -= new DataReceivedEventHandler(Owner.OnOutputDataReceived);
				VpnProcess.ErrorDataReceived -= new DataReceivedEventHandler(Owner.OnErrorDataReceived);
				ReleaseProcessAndFiles();
				ManagementClient client = Owner.managementClient;
				if (client != null)
				{
					client.Dispose();
				}
				if (!Owner.restartOnExit)
				{
					Owner.RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected)
					{
						DisconnectReason = Owner.disconnectReason ?? DisconnectReason.Generic
					});
					return;
				}
				try
				{
					Owner.Connect(Configuration);
				}
				catch (Exception exception)
				{
					DisconnectReason reason = DisconnectReason.Exception;
					string extra = null;
					VpnConnectException2 connectException = exception as VpnConnectException2;
					if (connectException != null)
					{
						reason = DisconnectReason.ConnectFailed;
						extra = JsonHelper.SerializeToString(connectException.GetParameters());
					}
					else if (exception is VpnConnectException)
					{
						reason = DisconnectReason.Generic;
					}
					Owner.RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Disconnected)
					{
						DisconnectReason = reason,
						Message = exception.Message,
						Extra = extra
					});
				}
			}

			internal void RunManagement()
			{
				try
				{
					ManagementClient client;
					Owner.managementClient = client = new ManagementClient(IPAddress.Loopback, ManagementPort);
					Owner.GetLogger().Debug(string.Format(ResourceStrings.GetString(29614), ManagementPort));
					Dictionary<string, string> lastStateLines = new Dictionary<string, string>();
					Stopwatch stopwatch = new Stopwatch();
					if (client.IsConnected())
					{
						client.SendCommand(ManagementSecret);
						IOHelper.SafeDelete(LogFilePath);
					}
					while (client.IsConnected())
					{
						if (Owner.StopIfDisconnectRequested())
						{
							return;
						}
						if (!client.SendCommand(ResourceStrings.GetString(29672)))
						{
							Owner.GetLogger().Warn(ResourceStrings.GetString(29686));
						}
						string response = client.ReadResponse();
						if (Owner.StopIfDisconnectRequested())
						{
							return;
						}
						if (!string.IsNullOrEmpty(response))
						{
							string[] lines = response.Split(new[] { ResourceStrings.GetString(29750) }, StringSplitOptions.RemoveEmptyEntries);
							for (int i = 0; i < lines.Length; i++)
							{
								string line = lines[i];
								if (line == ResourceStrings.GetString(29758))
								{
									client.ReadResponse();
									if (!client.SendCommand(ResourceStrings.GetString(29840) + RemoveLineBreaks(Configuration.GetCredentials().UserName)))
									{
										Owner.GetLogger().Warn(ResourceStrings.GetString(29876));
									}
									if (!client.SendCommand(ResourceStrings.GetString(29946) + RemoveLineBreaks(Configuration.GetCredentials().Password)))
									{
										Owner.GetLogger().Warn(ResourceStrings.GetString(29982));
									}
									Owner.GetLogger().Debug(ResourceStrings.GetString(30052));
									stopwatch = Stopwatch.StartNew();
									continue;
								}
								string[] parts = line.Split(',');
								if (parts.Length <= 1)
								{
									continue;
								}
								bool changed = false;
								string previousLine;
								if (!lastStateLines.TryGetValue(parts[1], out previousLine) || previousLine != line)
								{
									lastStateLines[parts[1]] = line;
									changed = true;
								}
								if (changed)
								{
									Owner.GetLogger().Debug(ResourceStrings.GetString(30090) + line);
								}
								string state = parts[1];
								if (state == ResourceStrings.GetString(30124))
								{
									stopwatch.Stop();
									if (Owner.GetState() != ConnectionState.Connected)
									{
										try
										{
											FirewallTask firewallTask = new FirewallTask();
											firewallTask.Context = this;
											firewallTask.Command = null;
											int? adapterIndex = null;
											if (!IsReady)
											{
												adapterIndex = GetAdapterIndex();
											}
											if (adapterIndex.HasValue)
											{
												firewallTask.Command = new NetworkAdapter(adapterIndex.Value);
											}
											else if (Owner.adapterId != null)
											{
												firewallTask.Command = new NetworkAdapter(Owner.adapterId);
											}
											if (Owner.StopIfDisconnectRequested())
											{
												return;
											}
											Owner.Connection.NetworkAdapters.RefreshAdapters(firewallTask.Command ?? throw new Exception(ResourceStrings.GetString(30204)));
											firewallTask.Command.AreDnsAddressesValid(RouteAddresses, RouteFlags.None);
											firewallTask.Command.AreDnsAddressesValid(DnsAddresses, RouteFlags.Dns);
											if (Owner.StopIfDisconnectRequested())
											{
												return;
											}
											Task.Run(new Action(firewallTask.SendFirewallRules));
										}
										catch (Exception exception)
										{
											Owner.GetLogger().ErrorWithSentry(ResourceStrings.GetString(29412), exception, null, null);
											Owner.Disconnect(DisconnectReason.Exception);
											return;
										}
										Owner.RaiseStateChanged(new ConnectionStateChanged(ConnectionState.Connected));
									}
								}
								else if (state == ResourceStrings.GetString(30146))
								{
									if (stopwatch.IsRunning && stopwatch.Elapsed.TotalSeconds > 10d)
									{
										stopwatch.Stop();
										Owner.GetLogger().Warn(ResourceStrings.GetString(30262));
										Owner.restartOnExit = true;
										Owner.StopVpnProcess();
									}
								}
								else if (state == ResourceStrings.GetString(30170) || state == ResourceStrings.GetString(30182))
								{
									stopwatch.Stop();
								}
							}
						}
						Thread.Sleep(200);
					}
				}
				catch (Exception exception)
				{
					if (!Owner.disconnectReason.HasValue)
					{
						Owner.GetLogger().Error(ResourceStrings.GetString(30316), exception);
					}
				}
			}
		}

		sealed class PrefixMatcher
		{
			public string Prefix;

			internal bool MatchesPrefix(string line)
			{
				return line.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);
			}
		}

		sealed class FirewallTask
		{
			public NetworkAdapter Command;
			public ConnectionContext Context;

			internal void SendFirewallRules()
			{
				Context.Owner.tapInstaller.RunInstallerAndLog(Command.Id, EventCategory.General, LogLevel.All);
			}
		}

		sealed class DeviceLineMatcher
		{
			public string Line;

			internal bool ContainsDevicePattern(string deviceOpenedPattern)
			{
				return Line.StartsWith(deviceOpenedPattern, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
