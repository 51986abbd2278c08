using System;
using System.IO;
using System.Text;
using BraroTor.Common;
using Xunit;

public class SignatureEOFReaderTests
{
    /// <summary>
    /// A PE32 skeleton: DOS header pointing at "PE\0\0" at 0x80, the certificate table entry at
    /// 0x80 + 24 + 96 + 32, and the table (16 bytes) at 0x200, followed by appended bytes.
    /// </summary>
    private static string WriteProgram(bool signed, string appended)
    {
        var file = new byte[0x200];
        file[0] = (byte)'M';
        file[1] = (byte)'Z';
        BitConverter.GetBytes(0x80).CopyTo(file, 0x3C);
        BitConverter.GetBytes(0x00004550).CopyTo(file, 0x80);
        BitConverter.GetBytes((ushort)0x10b).CopyTo(file, 0x80 + 24);
        if (signed)
        {
            BitConverter.GetBytes(0x200).CopyTo(file, 0x80 + 24 + 96 + 32);
            BitConverter.GetBytes(16).CopyTo(file, 0x80 + 24 + 96 + 36);
        }
        string path = Path.GetTempFileName();
        using (var stream = File.Create(path))
        {
            stream.Write(file, 0, file.Length);
            stream.Write(new byte[16], 0, 16);
            byte[] tail = Encoding.UTF8.GetBytes(appended);
            stream.Write(tail, 0, tail.Length);
        }
        return path;
    }

    [Theory]
    [InlineData(true, "{\"ref\":\"a1\"}\0\0", true, "{\"ref\":\"a1\"}")]
    [InlineData(true, "", false, null)]
    [InlineData(false, "{\"ref\":\"a1\"}", false, null)]
    public void DataAfterTheSignatureIsReturned(bool signed, string appended, bool found, string expected)
    {
        string path = WriteProgram(signed, appended);
        try
        {
            string data;
            Assert.Equal(found, SignatureEOFReader.ReadEOFSignatureData(path, out data));
            Assert.Equal(expected, data);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
