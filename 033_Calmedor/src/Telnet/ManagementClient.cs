/*
 * Exchanges text with a Telnet-style management service over TCP. Commands go out as ASCII with
 * every \n widened to \r\n. ReadResponse drains incoming bytes through ReadUntilLineBreak, which
 * strips Telnet commands and answers option requests on the same stream. Sending returns false and
 * reading returns null once the socket reports it is disconnected.
 */
namespace Telnet;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class ManagementClient : IDisposable
{
    private readonly TcpClient client;

    public ManagementClient(IPAddress address, int port)
    {
        this.client = new TcpClient(address.ToString(), port);
    }

    public bool SendCommand(string text)
    {
        // Where the newline is a lone LF, "status" becomes "status" plus LF here and "status" plus
        // CR LF on the wire.
        return this.Send(text + Environment.NewLine);
    }

    private bool Send(string text)
    {
        if (!this.client.Connected)
        {
            return false;
        }

        byte[] bytes = Encoding.ASCII.GetBytes(
            text.Replace("\n", "\r\n"));
        this.client.GetStream().Write(bytes, 0, bytes.Length);
        return true;
    }

    public string ReadResponse()
    {
        if (!this.client.Connected)
        {
            return null;
        }

        StringBuilder builder = new StringBuilder();
        // The loop ends once a 100 ms pause brings no new bytes, so reply parts that arrive within
        // that pause are joined into one string.
        do
        {
            this.ReadUntilLineBreak(builder);
            Thread.Sleep(100);
        }
        while (this.client.Available > 0);

        return builder.ToString();
    }

    public bool IsConnected()
    {
        return this.client.Connected;
    }

    private void ReadUntilLineBreak(StringBuilder builder)
    {
        while (this.client.Available > 0)
        {
            int input = this.client.GetStream().ReadByte();
            if (input == -1)
            {
                continue;
            }

            // Byte 255 is the Telnet IAC marker; any other byte is text and maps one-to-one to a
            // char.
            if (input != 255)
            {
                builder.Append((char)input);
                continue;
            }

            int verb = this.client.GetStream().ReadByte();
            if (verb == -1)
            {
                continue;
            }

            // Verbs 251 to 254 are WILL, WONT, DO and DONT, and each is answered with IAC, a reply
            // verb and the same option. A DO for option 3 (suppress go-ahead) gets WILL and any
            // other DO gets WONT; the other three verbs get DO for option 3 and DONT otherwise.
            if (verb >= 251 && verb <= 254)
            {
                int option = this.client.GetStream().ReadByte();
                if (option == -1)
                {
                    continue;
                }

                this.client.GetStream().WriteByte(255);
                if (option == 3)
                {
                    this.client.GetStream().WriteByte(
                        verb == 253
                            ? (byte)251
                            : (byte)253);
                }
                else
                {
                    this.client.GetStream().WriteByte(
                        verb == 253
                            ? (byte)252
                            : (byte)254);
                }

                this.client.GetStream().WriteByte((byte)option);
            }
            else if (verb == 255)
            {
                builder.Append((char)verb);
            }
        }
    }

    public void Dispose()
    {
        TcpClient tcpClient = this.client;
        if (tcpClient != null)
        {
            tcpClient.Dispose();
        }
    }
}
