/*
 * Checks IntelHex.Read one line at a time. A valid data record must parse into its fields, and
 * Write must give the same line back. A malformed line or an empty stream must give null.
 */
using HexInIt;
using System.IO;
using System.Text;
using Xunit;

namespace PrbDownloader.Tests
{
    public class IntelHexTests
    {
        private static StreamReader Lines(string text)
        {
            return new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void Read_ParsesARecord_AndWriteGivesTheSameLine()
        {
            // Length 0x10, address 0x0100, type 00, 16 data bytes and checksum 0x40, which brings
            // the sum of all 21 bytes to a multiple of 256.
            const string line = ":10010000214601360121470136007EFE09D2190140";
            IntelHex hex = new IntelHex();
            IntelHexStructure record = hex.Read(Lines(line + "\n:00000001FF\n"));
            Assert.Equal(0, record.type);
            Assert.Equal(0x0100, record.address);
            Assert.Equal(16, record.dataLen);
            Assert.Equal(new byte[] { 0x21, 0x46, 0x01, 0x36 }, new[] { record.data[0], record.data[1], record.data[2], record.data[3] });
            using (StreamWriter writer = new StreamWriter(new MemoryStream()))
            {
                // Write writes the record that Read just made current; Flush comes before the
                // rewind, or the line may still sit in the writer's buffer.
                hex.Write(writer);
                writer.Flush();
                writer.BaseStream.Position = 0;
                Assert.Equal(line, new StreamReader(writer.BaseStream).ReadLine());
            }
        }

        /// <summary>
        /// The cases in order: no leading colon, a G in place of a hex digit, one byte short of
        /// what length 0x10 needs, a checksum off by one, and an empty stream with no line at all.
        /// </summary>
        [Theory]
        [InlineData("10010000214601360121470136007EFE09D2190140")]
        [InlineData(":10010000214601360121470136007EFE09D21901G0")]
        [InlineData(":10010000214601360121470136007EFE09D21940")]
        [InlineData(":10010000214601360121470136007EFE09D2190141")]
        [InlineData("")]
        public void Read_ReturnsNull_ForALineThatIsNotARecord_AndAtTheEnd(string line)
        {
            Assert.Null(new IntelHex().Read(Lines(line)));
        }
    }
}
