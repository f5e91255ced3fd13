// Stand-in for the robot controller board's boot loader, a device that these machines lack. It
// plays the board's side of the download on its end of a pseudo-terminal pair at 115200 and writes
// the pages that it receives, in order, to an image file.
// Usage: mono Board.exe PORT IMAGE
using System;
using System.IO;
using System.IO.Ports;

namespace Board
{
    static class Program
    {
        static SerialPort port;

        static void Main(string[] args)
        {
            port = new SerialPort(args[0], 115200);
            port.Open();
            while (true)
            {
                // Idle: 0x39 every 20 ms, as after a reset, until the host echoes one back.
                port.ReadTimeout = 20;
                try
                {
                    if (port.ReadByte() != 0x39)
                        continue;
                }
                catch (TimeoutException)
                {
                    Send(0x39);
                    continue;
                }
                port.ReadTimeout = 2000;
                try
                {
                    Download(args[1]);
                }
                catch (TimeoutException)
                {
                    Console.WriteLine("The host stopped answering");
                }
            }
        }

        static void Download(string imagePath)
        {
            Send(0x55);
            while (port.ReadByte() != 0x55) { }
            Send(0x5e);
            int countLow = port.ReadByte();
            port.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0x3f }, 0, 7);
            MemoryStream image = new MemoryStream();
            while (true)
            {
                int page = port.ReadByte() << 8 | port.ReadByte();
                byte[] data = new byte[256];
                for (int read = 0; read < data.Length; )
                    read += port.Read(data, read, data.Length - read);
                int count = port.ReadByte() << 8 | countLow;
                image.Write(data, 0, data.Length);
                if (page == count)
                    break;
                Send(0x01);
            }
            File.WriteAllBytes(imagePath, image.ToArray());
            Console.WriteLine("Received " + image.Length / 256 + " pages");
            Send(0x7e);
            // The host confirms with two 0xFF.
            port.ReadByte();
            port.ReadByte();
        }

        static void Send(byte value)
        {
            port.Write(new byte[] { value }, 0, 1);
        }
    }
}
