// Stand-in for the companion tool, another program that these machines lack. It makes the folder
// that an installed companion tool has (Update PRCLAB Library copies libPRC.a into it), then asks
// PRB Downloader for a download through the registry key that the two share: it saves the file as
// "User_address", sets "Download" to "1", waits for Status 10 or 20 and prints it.
// Usage: mono Companion.exe FILE
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;

namespace Companion
{
    static class Program
    {
        const string SubKey = @"SOFTWARE\PRCLAB DOWNLOADER 0.1V";

        static void Main(string[] args)
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PishRobot", "PRCLAB", "firmware"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                key.SetValue("User_address", Path.GetFullPath(args[0]));
                key.SetValue("Status", "0");
                key.SetValue("Download", "1");
            }
            string status;
            do
            {
                Thread.Sleep(100);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKey))
                    status = key.GetValue("Status")?.ToString();
            }
            while (status != "10" && status != "20");
            Console.WriteLine(status);
        }
    }
}
