using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CardTool.Tests
{
    /// <summary>
    /// Card files for the stand-in reader: each test gets a folder of readers of its own.
    /// </summary>
    public static class Cards
    {
        private static int count;

        public static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cardtool-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id, name + "-" + (++count));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Makes a new folder of readers the stand-in plays, and returns it.</summary>
        public static string Readers()
        {
            string dir = NewFolder("readers");
            Environment.SetEnvironmentVariable("PCSC_READERS_DIR", dir);
            Environment.SetEnvironmentVariable("PCSC_DELAY_MS", null);
            return dir;
        }

        /// <summary>A contactless ATR as PC/SC part 3 builds it, with the standard and card name.</summary>
        public static string Atr(int standard, int name)
        {
            byte[] b = { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00, 0x00, 0x03, 0x06, (byte)standard, (byte)(name >> 8), (byte)name, 0, 0, 0, 0, 0 };
            for (int i = 1; i < 19; i++)
                b[19] ^= b[i];
            return Hex(b);
        }

        public static string Hex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }

        public static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        public static string Card(string atr, string uid, int block, byte[] data, string extra = "")
        {
            var s = new StringBuilder();
            s.Append("ATR " + atr + "\nUID " + uid + "\nBLOCK " + block + "\nDATA " + Hex(data) + "\n" + extra);
            return s.ToString();
        }

        /// <summary>A MIFARE Classic: the trailers hold key A and key B, the data blocks their number.</summary>
        public static byte[] Classic(int blocks, string keyA = "FFFFFFFFFFFF", string keyB = "FFFFFFFFFFFF")
        {
            byte[] m = new byte[blocks * 16];
            for (int b = 0; b < blocks; b++)
            {
                bool trailer = b < 128 ? b % 4 == 3 : b % 16 == 15;
                byte[] content = trailer ? Bytes(keyA + "FF078069" + keyB) : Enumerable.Repeat((byte)b, 16).ToArray();
                Array.Copy(content, 0, m, b * 16, 16);
            }
            return m;
        }

        public static byte[] Counting(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
        }

        public static string Put(string dir, string reader, string content)
        {
            string path = Path.Combine(dir, reader);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The memory the card file holds now.</summary>
        public static byte[] Data(string path)
        {
            return Bytes(string.Concat(File.ReadAllLines(path).Where(l => l.StartsWith("DATA ")).Select(l => l.Substring(5).Trim())));
        }

        public static byte[] FileData(string path, string filePath)
        {
            string line = File.ReadAllLines(path).First(l => l.StartsWith("FILE " + filePath));
            return Bytes(line.Split(' ')[2]);
        }
    }
}
