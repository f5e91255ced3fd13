/*
 * Runs PrbForm's message loop on a single-threaded apartment main thread.
 */
using System;
using System.Windows.Forms;

namespace PRB_Downloader
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new PrbForm());
        }
    }
}
