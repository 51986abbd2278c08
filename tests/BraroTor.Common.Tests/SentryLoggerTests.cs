using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BraroTor.Common;
using Xunit;

/// <summary>
/// The crash reports go to the DSN in GlobalConfig.json beside the program; here a loopback
/// listener that answers each report with one status code.
/// </summary>
public class SentryLoggerTests : IDisposable
{
    private readonly string _config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GlobalConfig.json");
    private readonly string _previous;
    private readonly HttpListener _listener = new HttpListener();
    private readonly BlockingCollection<string> _reports = new BlockingCollection<string>();
    private volatile int _status = 200;

    public SentryLoggerTests()
    {
        _previous = File.Exists(_config) ? File.ReadAllText(_config) : null;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        File.WriteAllText(_config, "{\"SentryDsn\": \"http://key@127.0.0.1:" + port + "/7\"}");
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        _reports.Add(context.Request.Url.AbsolutePath + "\n" + reader.ReadToEnd());
                    context.Response.StatusCode = _status;
                    var answer = Encoding.UTF8.GetBytes("{\"id\":\"1\"}");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        _listener.Close();
        if (_previous == null) File.Delete(_config);
        else File.WriteAllText(_config, _previous);
    }

    [Fact]
    public void AQueuedReportReachesTheReportEndpointWithItsData()
    {
        SentryLogger.Me.QueueException(new InvalidOperationException("no route"),
            e => SentryLogger.PrepareDataForSentryForException(e, "2.1"));

        string report;
        Assert.True(_reports.TryTake(out report, TimeSpan.FromSeconds(10)));
        Assert.StartsWith("/api/7/store/", report);
        Assert.Contains("no route", report);
        Assert.Contains("\"Version\":\"2.1\"", report);
    }

    [Fact]
    public void AFailedSendIsToldToTheSubscribers()
    {
        _status = 500;
        var failures = new BlockingCollection<Exception>();
        Action<Exception> handler = failures.Add;
        SentryLogger.Me.OnSentryExceptionOccurred += handler;
        try
        {
            SentryLogger.Me.QueueException(new InvalidOperationException("no route"));

            Exception failure;
            Assert.True(failures.TryTake(out failure, TimeSpan.FromSeconds(10)));
            Assert.IsType<WebException>(failure);
        }
        finally
        {
            SentryLogger.Me.OnSentryExceptionOccurred -= handler;
        }
    }
}
