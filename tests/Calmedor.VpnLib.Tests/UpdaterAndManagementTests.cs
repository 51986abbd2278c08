using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Calmedor.VpnLib.Vpn.SoftEtherVpn;
using Telnet;
using Xunit;

namespace Calmedor.VpnLib.Tests
{
    public class UpdaterAndManagementTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Serves the update on 127.0.0.1 with the given status and counts the requests.
        /// </summary>
        private static string Update(HttpStatusCode status, out Func<int> requests, out HttpListener server)
        {
            string prefix = string.Format("http://127.0.0.1:{0}/", FreePort());
            int count = 0;
            server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            var listener = server;
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    Interlocked.Increment(ref count);
                    context.Response.StatusCode = (int)status;
                    byte[] body = Encoding.ASCII.GetBytes("cabinet");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            requests = () => Volatile.Read(ref count);
            return prefix + "vpnclient.cab";
        }

        private static string RunUpdate(string url)
        {
            var updater = new SoftEtherVpnUpdater();
            var done = new TaskCompletionSource<string>();
            updater.Updated += (sender, hash) => done.TrySetResult(hash);
            updater.BeginUpdate(url, "0000");
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(updater.GetIsUpdating());
            return done.Task.Result;
        }

        [Fact]
        public void SoftEther_update_downloads_once_and_reports_a_failed_check()
        {
            string url = Update(HttpStatusCode.OK, out Func<int> requests, out HttpListener server);
            using ((IDisposable)server)
            {
                // The hash does not match the download, so the update ends without installing.
                Assert.Null(RunUpdate(url));
                Assert.Equal(1, requests());
            }
        }

        [Fact]
        public void SoftEther_update_tries_a_failing_download_three_times()
        {
            string url = Update(HttpStatusCode.NotFound, out Func<int> requests, out HttpListener server);
            using ((IDisposable)server)
            {
                Assert.Null(RunUpdate(url));
                Assert.Equal(3, requests());
            }
        }

        [Fact]
        public async Task Management_client_reads_the_engines_lines_and_answers_its_negotiation()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var accepted = listener.AcceptTcpClientAsync();
            using (var client = new ManagementClient(IPAddress.Loopback, port))
            using (var engine = await accepted)
            {
                NetworkStream stream = engine.GetStream();
                // A line, DO suppress-go-ahead, DO echo, an escaped 255 byte, and more text.
                byte[] sent = Encoding.ASCII.GetBytes(">STATE:1,CONNECTED\r\n").Concat(new byte[] { 255, 253, 3, 255, 253, 1, 255, 255 }).Concat(Encoding.ASCII.GetBytes("x\r\n")).ToArray();
                stream.Write(sent, 0, sent.Length);
                Thread.Sleep(200);

                string response = client.ReadResponse();
                Assert.Equal(">STATE:1,CONNECTED\r\n" + (char)255 + "x\r\n", response);
                var answer = new byte[6];
                stream.ReadTimeout = 5000;
                int read = 0;
                while (read < answer.Length)
                    read += stream.Read(answer, read, answer.Length - read);
                Assert.Equal(new byte[] { 255, 251, 3, 255, 252, 1 }, answer);

                Assert.True(client.SendCommand("state"));
                var line = new byte[7];
                read = 0;
                while (read < line.Length)
                    read += stream.Read(line, read, line.Length - read);
                Assert.Equal("state\r\n", Encoding.ASCII.GetString(line));
            }
            listener.Stop();
        }
    }
}
