using System;
using System.IO;
using System.Linq;

namespace HexInIt
{
    /// <summary>
    /// One Intel HEX record: type 0 holds data, type 1 ends the file.
    /// </summary>
    public class IntelHexStructure
    {
        public int type;
        public ushort address;
        public byte[] data = new byte[255];
        public int dataLen;
    }

    /// <summary>
    /// Reads and writes Intel HEX records, one ":LLAAAATT&lt;data&gt;CC" line each. It keeps one
    /// current record, which Read and NewRecord make and Write writes.
    /// </summary>
    public class IntelHex
    {
        private IntelHexStructure record = new IntelHexStructure();

        public IntelHexStructure NewRecord(int type, ushort address, byte[] data, int dataLen)
        {
            record = new IntelHexStructure { type = type, address = address, dataLen = dataLen };
            Array.Copy(data, record.data, dataLen);
            return record;
        }

        /// <returns>The next record, or null at the end of the stream or for a line that isn't a
        /// valid record</returns>
        public IntelHexStructure Read(StreamReader reader)
        {
            string line = reader.ReadLine();
            if (line == null || line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
                return null;
            byte[] bytes = new byte[line.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!Uri.IsHexDigit(line[1 + 2 * i]) || !Uri.IsHexDigit(line[2 + 2 * i]))
                    return null;
                bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
            }
            if (bytes.Length != bytes[0] + 5 || bytes.Sum(b => b) % 256 != 0)
                return null;
            return NewRecord(bytes[3], (ushort)(bytes[1] << 8 | bytes[2]), bytes.Skip(4).ToArray(), bytes[0]);
        }

        /// <summary>
        /// Writes the current record in upper-case hex, ending with the two's complement of the sum
        /// of its bytes.
        /// </summary>
        public void Write(StreamWriter writer)
        {
            byte[] bytes = new byte[record.dataLen + 5];
            bytes[0] = (byte)record.dataLen;
            bytes[1] = (byte)(record.address >> 8);
            bytes[2] = (byte)record.address;
            bytes[3] = (byte)record.type;
            Array.Copy(record.data, 0, bytes, 4, record.dataLen);
            bytes[bytes.Length - 1] = (byte)-bytes.Sum(b => b);
            writer.WriteLine(":" + BitConverter.ToString(bytes).Replace("-", ""));
        }
    }
}
