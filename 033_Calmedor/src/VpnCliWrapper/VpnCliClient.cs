using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Calmedor.Common;
using Calmedor.Common.Logging;
using ResourceStrings = StringTable.ResourceStrings;

namespace VpnCliWrapper
{
  internal class VpnCliClient : IDisposable
  {
    #region EventHandlers

    /// <summary>
    /// Raised from the process exit callback on a thread pool thread, after the state is already
    /// back to Idle.
    /// </summary>
    public event EventHandler Exited;

    #endregion

    #region Types

    /// <summary>
    /// Client state
    /// </summary>
    private enum ConnectionState2
    {
      Idle = 0,
      Starting = 1,
      Connected = 2,
      Disconnected = 3,
    }

    #endregion

    #region Members

    /// <summary>
    /// Process for cli client
    /// </summary>
    private Process process;

    /// <summary>
    /// Lock for command execution
    /// </summary>
    private readonly object processLock = new object();

    /// <summary>
    /// Process start file path
    /// </summary>
    private readonly string classExe;

    /// <summary>
    /// Leading process arguments
    /// </summary>
    private readonly string classPath;

    /// <summary>
    /// Sync for wait for final state
    /// </summary>
    private readonly ManualResetEventSlim requestLock = new ManualResetEventSlim();

    /// <summary>
    /// Cancellation event for wait
    /// </summary>
    private CancellationTokenSource requestCancel = new CancellationTokenSource();

    /// <summary>
    /// Logging instance
    /// </summary>
    private readonly ILogger log = LoggerFactory.Get("Common.Win32.RasConnectionManager");

    /// <summary>
    /// Command currently sent
    /// </summary>
    private string request;

    /// <summary>
    /// Temporary buffer for standard output capture
    /// </summary>
    private StringBuilder tmpOut;

    /// <summary>
    /// Response of the last command
    /// </summary>
    private CliResponse response;

    /// <summary>
    /// Manager state
    /// </summary>
    private ConnectionState2 state;

    /// <summary>
    /// Log standard output lines
    /// </summary>
    private bool logOutput;

    #endregion

    #region Constructor

    public VpnCliClient(string exe, string path)
    {
      // Both values are required. The path is also used to match the ready line printed by the
      // client.
      classExe = exe ?? throw new ArgumentNullException(nameof(exe));
      classPath = path ?? throw new ArgumentNullException(nameof(path));
    }

    #endregion

    #region API

    /// <summary>
    /// Is connected
    /// </summary>
    /// <returns>Is connected</returns>
    [SpecialName]
    public bool IsConnected()
    {
      // State is written from the output and exit callbacks on other threads without the lock, so
      // this is a snapshot.
      return state == ConnectionState2.Connected;
    }

    /// <summary>
    /// Is disconnected
    /// </summary>
    [SpecialName]
    public bool IsDisconnected()
    {
      return state == ConnectionState2.Disconnected;
    }

    /// <summary>
    /// Start cli client and wait for connection
    /// </summary>
    public void StartProcess(string arg)
    {
      /// Check state
      if (state != ConnectionState2.Idle)
        throw new InvalidOperationException("Already started.");

      /// Log
      log.Debug("Starting RasService process");

      /// Change state
      state = ConnectionState2.Starting;

      /// Fresh sync for this run
      if (requestCancel.IsCancellationRequested)
        requestCancel = new CancellationTokenSource();
      requestLock.Reset();

      /// Create process
      var p = new Process();

      /// Prepare process for execution
      p.StartInfo = new ProcessStartInfo(classExe, string.IsNullOrEmpty(arg) ? classPath + ResolveText(15214) : classPath + " " + arg)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
        RedirectStandardOutput = true,
        RedirectStandardInput = true,
        StandardOutputEncoding = Encoding.UTF8,
        StandardErrorEncoding = Encoding.UTF8,
      };

      /// Prepare
      p.EnableRaisingEvents = true;

      /// Register exit
      p.Exited += new EventHandler((_sender, _e) =>
      {
        /// Already idle
        if (state == ConnectionState2.Idle)
          return;

        /// Detach events
        p.OutputDataReceived -= new DataReceivedEventHandler(Process_OutputDataReceived);
        // The handlers are detached before Dispose so no late output callback runs on a disposed
        // process.
        p.ErrorDataReceived -= new DataReceivedEventHandler(Process_ErrorDataReceived);
        // The exit handler disposes the process itself, so Disconnect may touch a disposed object
        // if exit has already run.
        p.Dispose();

        /// Stop waiting
        requestCancel.Cancel();

        /// Change state
        state = ConnectionState2.Idle;

        /// Notify
        Exited?.Invoke(this, EventArgs.Empty);
      });

      /// Attach output
      p.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
      p.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);

      /// Store
      process = p;

      /// Run
      p.Start();
      p.BeginOutputReadLine();
      p.BeginErrorReadLine();

      /// Wait for connection
      try
      {
        // Blocks until the output handler sees the ready line and sets the event, or until the
        // exit handler or a disconnect line cancels the token. Cancellation is swallowed here; the
        // state check below decides success or failure.
        requestLock.Wait(requestCancel.Token);
      }
      catch (OperationCanceledException)
      {
        /// Cancelled
      }

      /// Validate
      if (state != ConnectionState2.Connected)
        throw new Exception(ResolveText(15234));

      /// Log
      log.Debug(ResolveText(15330));
    }

    /// <summary>
    /// Set password
    /// </summary>
    /// <param name="password">ras password</param>
    public void PasswordSet(string password)
    {
      // A null password is sent as an empty parameter rather than being rejected.
      _ = Execute(
          "RAS_PASSWORD_SET",
          password ?? "",
          true);
    }

    /// <summary>
    /// Stop cli client
    /// </summary>
    public void Disconnect()
    {
      /// Check state
      if (state == ConnectionState2.Idle)
        throw new InvalidOperationException(ResolveText(15372));

      /// Stop waiting
      requestCancel.Cancel();

      // A connected client is asked to close itself. In any other state the process is killed,
      // since it never reached the point where it reads commands.
      if (state == ConnectionState2.Connected)
      {
        /// Log
        log.Debug(ResolveText(15416));

        /// Ask for close
        process.StandardInput.WriteLine("RAS_CLOSECONN");
      }
      else
      {
        /// Log
        log.Debug(ResolveText(15450));

        /// Kill
        SafeRunner.Catch(() => process.Kill());
      }

      /// Wait for exit
      try
      {
        // Waits at most 2000 ms. If the wait throws, the process is killed as a fallback. A
        // timeout alone does not trigger a kill.
        process.WaitForExit(2000);
      }
      catch (Exception)
      {
        SafeRunner.Catch(() => process.Kill());
      }

      /// Log
      log.Debug(ResolveText(15472));
    }

    /// <summary>
    /// Create account
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="server">ras server ip address</param>
    /// <param name="userName">username</param>
    /// <param name="nicName">nic name</param>
    public void AccountCreate(string accountName, string server, string userName, string nicName)
    {
      _ = Execute(
          "RAS_ACCOUNT_CREATE",
          accountName + "," + server + "," + userName + "," + nicName,
          true);
    }

    /// <summary>
    /// Set account server
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="server">ras server ip address</param>
    public void AccountSet(string accountName, string server)
    {
      // The fields are pipe-separated with a trailing pipe. AccountCreate instead uses commas with
      // no trailing separator.
      _ = Execute(
          "RAS_ACCOUNT_SET",
          accountName + "|" + server + "|",
          true);
    }

    /// <summary>
    /// Set option value
    /// </summary>
    /// <param name="value">value</param>
    public void SetOptionValue(string value)
    {
      _ = Execute(
          "RAS_ACCOUNT_BRIDGE",
          value ?? "",
          true);
    }

    /// <summary>
    /// Set key and value
    /// </summary>
    /// <param name="key">key</param>
    /// <param name="value">value</param>
    public void SetKeyValue(string key, string value)
    {
      _ = Execute(
          ResolveText(15738),
          key + ResolveText(15784) + value + ResolveText(15812),
          true);
    }

    /// <summary>
    /// Set password for account
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="password">ras account password</param>
    public void AccountPasswordSet(string accountName, string password)
    {
      _ = Execute(
          "RAS_ACCOUNT_PASSWORD",
          accountName + "|" + password + "|",
          true);
    }

    /// <summary>
    /// Set nic username auth
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="username">nic username</param>
    public void AccountUsernameSet(string accountName, string username)
    {
      // Unlike most setters, this parameter has no trailing pipe. logOutput takes its default of
      // true.
      _ = Execute(
          "RAS_ACCOUNT_SET_NICUSERNAME",
          accountName + "|" + username
      );
    }

    /// <summary>
    /// Connect nic to account
    /// </summary>
    /// <param name="accountName">ras account name</param>
    public void AccountConnect(string accountName)
    {
      _ = Execute(
          "RAS_TUNNEL_CONNECT",
          accountName,
          true);
    }

    /// <summary>
    /// Disconnect nic from account
    /// </summary>
    /// <param name="accountName">ras account name</param>
    public void AccountDisconnect(string accountName)
    {
      _ = Execute(
          "RAS_TUNNEL_DISCONNECT",
          accountName,
          true
      );
    }

    /// <summary>
    /// Setup account details
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="maxTCP">max connections</param>
    /// <param name="half">use half open connections instead</param>
    /// <param name="interval">interval</param>
    public void AccountDetailSet(string accountName, uint maxTCP, uint interval, bool half, bool disableUdp, bool noTrack)
    {
      // The order is half, noTrack, disableUdp, which differs from the parameter order. For
      // example, ("a", 8, 5, true, false, true) sends "a,8,5,1,1,0".
      _ = Execute(
          "RAS_SET_DETAIL",
          string.Format(
              "{0},{1},{2},{3},{4},{5}",
              accountName,
              maxTCP,
              interval,
              Bool2Str(half),
              Bool2Str(noTrack),
              Bool2Str(disableUdp))
      );
    }

    /// <summary>
    /// Get account settings
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <returns>settings</returns>
    public Dictionary<string, string> AccountGet(string accountName)
    {
      return Parse(
          Execute("RAS_ACCOUNTSTATUS", accountName, false)
      );
    }

    /// <summary>
    /// Get nic settings
    /// </summary>
    /// <param name="nicName">nic name</param>
    /// <returns>settings</returns>
    public Dictionary<string, string> NicGetSetting(string nicName)
    {
      return Parse(
          Execute("RAS_NIC_GETINFO", nicName, false)
      );
    }

    /// <summary>
    /// Get account status
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <returns>settings</returns>
    public Dictionary<string, string> AccountStatusGet(string accountName)
    {
      return Parse(
          Execute("RAS_ACCOUNT_STATUS", accountName, false)
      );
    }

    /// <summary>
    /// Enable nic
    /// </summary>
    /// <param name="nicName">nic name</param>
    public void NicEnable(string nicName)
    {
      _ = Execute("RAS_NIC_ENABLE", nicName);
    }

    /// <summary>
    /// Create nic
    /// </summary>
    /// <param name="nicName">nic name</param>
    public CliResponse NicCreate(string nicName)
    {
      return Execute("RAS_NIC_CREATE", nicName);
    }

    /// <summary>
    /// Setup account ras retry time
    /// </summary>
    /// <param name="accountName">ras account name</param>
    /// <param name="retry">times</param>
    /// <param name="interval">interval</param>
    public void AccountRetrySet(string accountName, int retry, int interval)
    {
      // Numbers are formatted with the current culture.
      _ = Execute(
          "RAS_ACCOUNT_SET_RETRYINTERVAL",
          string.Format("{0}|{1}|{2}|", accountName, retry, interval));
    }

    /// <summary>
    /// Hide status window
    /// </summary>
    /// <param name="accountName">ras account name</param>
    public void AccountStatusHide(string accountName)
    {
      _ = Execute(
          "RAS_STATUS_HIDE",
          accountName
      );
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
      // Dispose only releases the sync objects. It does not stop or dispose the process, so
      // Disconnect should come first.
      requestCancel.Dispose();
      requestLock.Dispose();
    }

    #endregion

    #region Functions

    /// <summary>
    /// Parse output
    /// </summary>
    /// <param name="rw">raw output from cli client</param>
    /// <returns></returns>
    private static Dictionary<string, string> Parse(object rw)
    {
      var response = new Dictionary<string, string>();

      if (rw != null)
      {
        // A failed or null response gives an empty dictionary rather than an exception.
        if (((CliResponse)rw).IsSuccess() == true)
        {
          // The data is split on Environment.NewLine, which matches what AppendLine wrote when
          // capturing. Blank lines are dropped.
          foreach (var one in ((CliResponse)rw).GetData().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
          {
            var item = one.Split('|');
            // Only lines with exactly one pipe become entries. Lines with no pipe or with extra
            // pipes are ignored. A later duplicate key overwrites an earlier one.
            if (item.Length == 2)
            {
              response[item[0].Trim()] = item[1].Trim();
            }
          }
        }
      }

      return response;
    }

    /// <summary>
    /// Standard error output received
    /// </summary>
    private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
      /// Has no data output
      if (string.IsNullOrEmpty(e.Data))
        return;

      /// Error
      log.ErrorWithSentry("ErrStream: " + e.Data, null, null, null);
    }

    /// <summary>
    /// Standard output received
    /// </summary>
    private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
      /// Has no data output
      if (string.IsNullOrEmpty(e.Data))
        return;

      /// Log
      if (logOutput)
        log.Debug("ErrStream: " + e.Data);

      /// Connected
      if (state == ConnectionState2.Starting && e.Data == ResolveText(16598) + classPath + ResolveText(16652))
      {
        // This sets requestLock, the same event Execute waits on, so the ready line releases the
        // wait in StartProcess. It only matches while the state is Starting, so the line is never
        // taken as ready twice.
        state = ConnectionState2.Connected;
        requestLock.Set();
      }

      /// Response begins
      if (e.Data.StartsWith(ResolveText(16660) + request + ResolveText(16686)))
      {
        // A response header resets the capture buffer, so the lines of an earlier command never
        // leak into this one. The header line itself is not captured.
        tmpOut = new StringBuilder();
        return;
      }

      /// Disconnected
      if (e.Data.Contains(ResolveText(16712)))
      {
        log.Debug(ResolveText(16712));
        // A disconnect line cancels every pending and later wait. The token is only recreated by the
        // next start, so every Execute after this returns null without waiting.
        state = ConnectionState2.Disconnected;
        requestCancel.Cancel();
        return;
      }

      /// No response in progress
      if (tmpOut == null)
        return;

      /// Capture
      tmpOut.AppendLine(e.Data);

      /// Response end?
      if (!e.Data.StartsWith(ResolveText(16762)) && e.Data != ResolveText(16822))
        return;

      /// Success
      var success = e.Data == ResolveText(16822);
      // Stays 0 for a success line, and also for a failure line whose code is missing or cannot be
      // parsed.
      var id = 0;

      if (!success)
      {
        /// Parse
        var each = e.Data.Split(new string[] { "\t" }, StringSplitOptions.None);
        // A failure line must split on the tab into exactly two parts, with the second ending in
        // the known suffix. Only then is the number before the suffix parsed.
        if (each.Length == 2 && each[1].EndsWith(ResolveText(16924)))
        {
          /// Get
          if (!int.TryParse(each[1].Replace(ResolveText(16924), ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
          {
            /// Error
            log.ErrorWithSentry("Invalid response.", null, new Dictionary<string, string>() { { "Response", e.Data } }, null);
          }
        }
      }

      /// Create object
      response = new CliResponse(success, tmpOut.ToString(), id);

      /// Signal
      requestLock.Set();
    }

    /// <summary>
    /// Check client is connected
    /// </summary>
    private void CheckProcess()
    {
      /// Validate
      if (state != ConnectionState2.Connected)
        throw new InvalidOperationException("Not started yet.");
    }

    /// <summary>
    /// Send command to cli client and wait for its response
    /// </summary>
    /// <param name="command">Command to send</param>
    /// <param name="param">Command parameter</param>
    /// <param name="logOutput">Log output lines of the command</param>
    private CliResponse Execute(string command, string param = null, bool logOutput = true)
    {
      CliResponse answer;

      /// Prevent concurrent call
      lock (processLock)
      {
        /// Check for start
        CheckProcess();

        /// Store request
        request = command;
        // This is read by the output handler on another thread. It decides whether lines are
        // logged for this command only.
        this.logOutput = logOutput;
        // Cleared before sending, so a response left over from an earlier command is never
        // returned for this one.
        response = null;

        /// Reset sync
        requestLock.Reset();

        /// Send
        process.StandardInput.WriteLine(command + "\t" + (param ?? "").Replace("\r", "").Replace("\n", ""));

        /// Wait for signal
        try
        {
          // Waits with no timeout. If the client never prints an end line, this call and the lock
          // stay held until the token is cancelled by exit, disconnect or Disconnect.
          requestLock.Wait(requestCancel.Token);

          /// Read answer
          answer = response;
        }
        catch (OperationCanceledException)
        {
          /// Wait cancelled (shutdown)
          answer = null;
        }
      }

      // Null means the wait was cancelled by exit, disconnect or Disconnect. Callers that parse
      // the result get an empty dictionary from Parse in that case.
      return answer;
    }

    /// <summary>
    /// Get boolean property as string
    /// </summary>
    /// <param name="flag">flag</param>
    /// <returns>1|0</returns>
    private static string Bool2Str(bool flag)
    {
      return flag ? "1" : "0";
    }

    /// <summary>
    /// Get text from string table
    /// </summary>
    /// <param name="id">text id</param>
    /// <returns>text</returns>
    private static string ResolveText(int id)
    {
      return ResourceStrings.GetString(id);
    }
    #endregion

  }
}
