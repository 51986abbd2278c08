using System;
using System.IO;
using System.Text;

namespace BraroTor.Common
{
    /// <summary>
    /// Reads data appended to a signed program file after its signature (the certificate table,
    /// the last part of a signed PE file).
    /// </summary>
    public static class SignatureEOFReader
    {
        /// <summary>
        /// True when the file is a signed PE file with text after its certificate table; data is
        /// that text without its zero padding, else null.
        /// </summary>
        public static bool ReadEOFSignatureData(string path, out string data)
        {
            data = null;
            byte[] file = File.ReadAllBytes(path);
            if (file.Length < 0x40 || file[0] != 'M' || file[1] != 'Z')
                return false;
            int pe = BitConverter.ToInt32(file, 0x3C);
            if (pe < 0 || pe + 24 + 2 > file.Length || BitConverter.ToUInt32(file, pe) != 0x00004550)
                return false;
            int optionalHeader = pe + 24;
            // The data directories follow 96 bytes of PE32 or 112 bytes of PE32+ fields; the
            // certificate table is the fifth directory (8 bytes each).
            ushort magic = BitConverter.ToUInt16(file, optionalHeader);
            int directories = optionalHeader + (magic == 0x20b ? 112 : 96);
            int security = directories + 4 * 8;
            if (security + 8 > file.Length)
                return false;
            long offset = BitConverter.ToUInt32(file, security);
            long size = BitConverter.ToUInt32(file, security + 4);
            if (offset == 0 || size == 0 || offset + size >= file.Length)
                return false;
            string text = Encoding.UTF8.GetString(file, (int)(offset + size), (int)(file.Length - offset - size)).Trim('\0');
            if (text.Length == 0)
                return false;
            data = text;
            return true;
        }
    }
}
