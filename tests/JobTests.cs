/*
 * Drives PrbForm end to end: each test seeds the settings key, opens the form, clicks its controls
 * and checks the status box, the saved settings and the image file that the board program writes.
 * All tests share that key, the /dev/ttyUSB0 link, the image file and the current directory, so
 * they run one at a time, and the constructor and Dispose reset each one. Plug builds a scripted
 * board on a new pseudo-terminal pair, and Link points /dev/ttyUSB0 at it or back at the board
 * program. WriteHex makes input files with IntelHex, and Flashed gives the bytes the board should
 * end up holding.
 */
using HexInIt;
using Microsoft.Win32;
using PRB_Downloader;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Utility.ModifyRegistry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrbDownloader.Tests
{
    /// <summary>
    /// Each job driven through a shown PrbForm as a user drives it. The board is the stand-in that
    /// stubs/with-board.sh starts on /dev/ttyUSB0.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Redirected in the constructor to the key that the form and the companion tool share.
        /// </summary>
        private readonly ModifyRegistry settings = new ModifyRegistry();
        /// <summary>
        /// A new random folder for each test holds its hex files and pty links; Dispose deletes it
        /// with all its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The board program on /dev/ttyUSB0 writes the pages it receives to this file, and
        /// downloads are checked against it.
        /// </summary>
        private readonly string boardImage = Environment.GetEnvironmentVariable("BOARD_IMAGE");
        /// <summary>
        /// The board program's port, which /dev/ttyUSB0 links to; Dispose and some tests relink to
        /// it.
        /// </summary>
        private readonly string boardPort = Environment.GetEnvironmentVariable("BOARD_PORT");
        /// <summary>
        /// 1000 bytes of i*7+3 cut to a byte (i=40 gives 283, kept as 27). That makes 62 full
        /// 16-byte records plus one of 8, and 3 full 256-byte pages plus 232 bytes, so four pages
        /// on the board.
        /// </summary>
        private readonly byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7 + 3)).ToArray();
        private PrbForm form;
        private Process socat;

        public JobTests()
        {
            // Dropping the whole key (false: no error when it is absent) starts each test with no
            // saved file, port, status or request.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PRCLAB DOWNLOADER 0.1V", false);
            // Swaps the product-derived name for the companion tool's one, so settings works on
            // the key just cleared.
            settings.ReplaceSubkeyString("PRB DOWNLOADER", "PRCLAB DOWNLOADER 0.1V");
            Directory.CreateDirectory(folder);
            // Relative paths such as libPRC.a resolve against the build folder; the library test
            // moves the current directory, and this puts it back.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // An image left by an earlier test would make a download that never happened look
            // successful.
            File.Delete(boardImage);
        }

        public void Dispose()
        {
            form?.Dispose();
            // A pty pair from Plug may still be open; killing socat closes it.
            if (socat != null && !socat.HasExited)
                socat.Kill();
            Link(boardPort);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// DoEvents handles the messages queued by Show, so the form's start-up work, such as
        /// writing Status 0, is done before the test looks.
        /// </summary>
        private void Open()
        {
            form = new PrbForm();
            form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Searches child controls at every depth; Single throws, failing the test, when the name
        /// matches none or several.
        /// </summary>
        private T Find<T>(string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// PerformClick runs the handler on this thread, so the test waits until a download ends;
        /// disposing the timer on return cancels the 60 s limit.
        /// </summary>
        private void Click(string name)
        {
            // A click that never returns ends the run as failed.
            using (new System.Threading.Timer(_ => Environment.FailFast(name + " hangs"), null, 60000, Timeout.Infinite))
                Find<Button>(name).PerformClick();
        }

        /// <summary>
        /// -s makes a symbolic link, -f replaces an existing one, and -n keeps ln from following a
        /// link that points at a directory; WaitForExit puts the link in place before the form
        /// opens the port.
        /// </summary>
        private static void Link(string port)
        {
            Process.Start("ln", "-sfn " + port + " /dev/ttyUSB0").WaitForExit();
        }

        /// <summary>
        /// Starts a board of the test's own on a new pseudo-terminal pair and returns the host's end.
        /// Like a board in its boot loader it sends 0x39 until the host echoes one, then plays on;
        /// with no play the port stays silent.
        /// </summary>
        private string Plug(Action<SerialPort> play)
        {
            string host = Path.Combine(folder, Path.GetRandomFileName()), board = host + "-board";
            // socat joins two pseudo-terminals in raw mode without echo, so bytes pass unchanged
            // both ways; each link= names a symlink to one end.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + host + " pty,raw,echo=0,link=" + board);
            // socat makes the links after it starts, so the test polls every 50 ms until both
            // exist.
            while (!File.Exists(host) || !File.Exists(board))
                Thread.Sleep(50);
            // The 20 ms timeout paces the idle 0x39 bytes, one after each timeout.
            SerialPort port = new SerialPort(board, 115200) { ReadTimeout = 20 };
            port.Open();
            // A background thread lets the test process end while a board is still waiting.
            new Thread(() =>
            {
                // Read timeouts, and the port vanishing when socat is killed, end this thread
                // without failing the test.
                try
                {
                    // With a null play the loop never runs, nothing is ever sent and the thread
                    // ends, leaving a port that never answers.
                    while (play != null)
                    {
                        try
                        {
                            if (port.ReadByte() == 0x39)
                                break;
                        }
                        catch (TimeoutException)
                        {
                            port.Write(new byte[] { 0x39 }, 0, 1);
                        }
                    }
                    // The play's reads wait up to 3 s for the host.
                    port.ReadTimeout = 3000;
                    play?.Invoke(port);
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return host;
        }

        private string Status()
        {
            return Find<TextBox>("tb_status").Text;
        }

        /// <summary>Writes data as an Intel HEX file of 16-byte records and an end record.</summary>
        private string WriteHex(string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            IntelHex hex = new IntelHex();
            using (StreamWriter writer = new StreamWriter(path))
            {
                // The last pass has i=992: Math.Min(16, 8) gives an 8-byte record at address 992.
                for (int i = 0; i < bytes.Length; i += 16)
                {
                    // Skip copies all the remaining bytes, but NewRecord keeps only the first
                    // dataLen of them.
                    hex.NewRecord(0, (ushort)i, bytes.Skip(i).ToArray(), Math.Min(16, bytes.Length - i));
                    hex.Write(writer);
                }
                // The end record is written as ":00000001FF".
                hex.NewRecord(1, 0, new byte[0], 0);
                hex.Write(writer);
            }
            return path;
        }

        /// <summary>The data as the board holds it: padded with 0xFF, with one more page when the
        /// data fills its last page.</summary>
        private byte[] Flashed(byte[] bytes)
        {
            // 1000 % 256 = 232, so 24 bytes of 0xFF make 1024; for 512 bytes, 256 - 0 adds a whole
            // page.
            return bytes.Concat(Enumerable.Repeat((byte)0xFF, 256 - bytes.Length % 256)).ToArray();
        }

        [Fact]
        public void Start_ShowsSavedFileAndPort_AndWritesStatus0()
        {
            // Status starts at 20 so that the check below sees the form reset it to 0.
            settings.Write("User_address", "/firmware/robot.hex");
            settings.Write("User_Com", "/dev/ttyUSB0");
            settings.Write("Status", "20");
            Open();
            Assert.Equal("/firmware/robot.hex", Find<TextBox>("tb_Address").Text);
            Assert.Equal("/dev/ttyUSB0", Find<ComboBox>("cmb_com").Text);
            Assert.Equal("PRB Downloader 0.1.0.0", form.Text);
            Assert.Equal("0", settings.Read("Status"));
        }

        [Fact]
        public void Browse_OpensAtSavedFile_AndShowsAndSavesTheChosenOne()
        {
            string saved = WriteHex("saved.hex", data);
            string chosen = WriteHex("chosen.hex", data);
            settings.Write("User_address", saved);
            Open();
            string shownName = null;
            // Click blocks inside the modal dialog's message loop, where this timer still fires;
            // after 300 ms it acts as the user.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // Stopping the timer first makes it act only once.
                timer.Stop();
                // The dialog is the only open form other than PrbForm.
                Form dialog = Application.OpenForms.Cast<Form>().Single(f => f != form);
                // The file-name box is a plain ComboBox; the filter box is told apart by the "(*."
                // pattern in its text.
                ComboBox fileName = dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("(*."));
                shownName = fileName.Text;
                fileName.Text = chosen;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
            timer.Start();
            Click("buttonBrowse");
            // The dialog must open on the saved file and show just its name.
            Assert.Equal("saved.hex", shownName);
            Assert.Equal(chosen, Find<TextBox>("tb_Address").Text);
            Assert.Equal(chosen, settings.Read("User_address"));
        }

        [Fact]
        public void FactoryResetFile_ShowsAndSavesTheShippedFirmware()
        {
            Open();
            Click("buttonDefault");
            string shown = Find<TextBox>("tb_Address").Text;
            Assert.EndsWith("prb-firmware.prbhex", shown);
            Assert.True(File.Exists(shown));
            Assert.Equal(shown, settings.Read("User_address"));
        }

        [Fact]
        public void PortList_ListsAutoSearch_TheSavedPort_AndTheSystemPorts()
        {
            Open();
            ComboBox box = Find<ComboBox>("cmb_com");
            // Control.OnClick is protected, so reflection raises the Click event as a mouse click
            // on the box would.
            MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
            onClick.Invoke(box, new object[] { EventArgs.Empty });
            // Expects Auto Search followed by the system ports, here only /dev/ttyUSB0.
            Assert.Equal(new[] { "Auto Search", "/dev/ttyUSB0" }, box.Items.Cast<string>());
            settings.Write("User_Com", "/dev/ttyACM7");
            onClick.Invoke(box, new object[] { EventArgs.Empty });
            // A saved port that is not a system port goes above Auto Search.
            Assert.Equal(new[] { "/dev/ttyACM7", "Auto Search", "/dev/ttyUSB0" }, box.Items.Cast<string>());
        }

        [Fact]
        public void Download_WithAutoSearch_FlashesTheFile_AndSavesThePort()
        {
            settings.Write("User_address", WriteHex("firmware.hex", data));
            Open();
            // With no saved port the box stays on Auto Search.
            Assert.Equal("Auto Search", Find<ComboBox>("cmb_com").Text);
            Click("btn_Download");
            Assert.Equal("Downloaded Successfully", Status());
            Assert.Equal("10", settings.Read("Status"));
            // The port that answered is saved for next time.
            Assert.Equal("/dev/ttyUSB0", settings.Read("User_Com"));
            Assert.Equal(Flashed(data), File.ReadAllBytes(boardImage));
        }

        /// <summary>
        /// The board answers the host's echo with replies[0], its 0x55 with replies[1], the page
        /// count with replies[2] and each page with the next reply (or, when answersEveryPage, with
        /// the last one again), and then says nothing more.
        /// </summary>
        [Theory]
        [InlineData("Downloaded Successfully", false, new byte[] { 0x55, 0x5e, 0x3f, 1, 1, 1, 0x7e })]
        [InlineData("Download Failed!", false, new byte[] { 0x55 })]
        [InlineData("Download Failed!", false, new byte[] { 0x55, 0x41 })]
        [InlineData("Download Failed!", true, new byte[] { 0x55, 0x5e, 0x3f, 1 })]
        public void Download_EndsAsTheBoardsAnswersSay(string result, bool answersEveryPage, byte[] replies)
        {
            settings.Write("User_address", WriteHex("firmware.hex", data));
            settings.Write("User_Com", Plug(port =>
            {
                // Step 0 replies at once, since Plug has taken the host's echo; step 1 skips bytes
                // until the host's 0x55; step 2 takes one count byte. Each later step takes 259
                // bytes: a two-byte page number, 256 data bytes and one count byte. For the four
                // pages, steps 3 to 6 reply 1, 1, 1, 0x7e.
                for (int step = 0; step < replies.Length || answersEveryPage; step++)
                {
                    if (step == 1)
                        while (port.ReadByte() != 0x55) { }
                    else if (step == 2)
                        port.ReadByte();
                    else if (step > 2)
                        for (int i = 0; i < 259; i++)
                            port.ReadByte();
                    // Math.Min repeats the last reply once the steps outrun the list. In the
                    // fourth case every page, the last included, gets 1 and never 0x7e, and the
                    // loop ends only when a read times out.
                    port.Write(replies, Math.Min(step, replies.Length - 1), 1);
                }
            }));
            Open();
            Click("btn_Download");
            Assert.Equal(result, Status());
            // A failed download leaves Status 20, a successful one 10.
            Assert.Equal(result == "Download Failed!" ? "20" : "10", settings.Read("Status"));
        }

        [Fact]
        public void AutoSearch_AfterTheBoardIsUnpluggedMidway_FreesThePort_AndFindsOnlyABoardThatAnswers()
        {
            settings.Write("User_address", WriteHex("firmware.hex", data));
            // The board is dropped right after the echo by killing the socat that joins the pair.
            Link(Plug(port => socat.Kill()));
            Open();
            Click("btn_Download");
            // After the failure the button must offer a new download.
            Assert.Equal("Download", Find<Button>("btn_Download").Text);
            Assert.Equal("20", settings.Read("Status"));

            // A port that never sends 0x39 must not count as a board.
            Link(Plug(null));
            Click("btn_Download");
            Assert.Equal("No PRBs found!", Status());

            // After both failures a download on the board program's port must still succeed.
            Link(boardPort);
            Click("btn_Download");
            Assert.Equal("Downloaded Successfully", Status());
        }

        [Fact]
        public void Encrypt_WritesAnEncryptedPrbhexBesideTheHexC_AndFlashesNothing()
        {
            // The form must write a .hex-c file out as a .prbhex with the same base name rather
            // than send it.
            string source = WriteHex("firmware.hex-c", data);
            settings.Write("User_address", source);
            Open();
            Click("btn_Download");
            string[] plain = File.ReadAllLines(source);
            string[] encrypted = File.ReadAllLines(Path.Combine(folder, "firmware.prbhex"));
            // The first nine characters (colon, length, address and type) are kept; only data and
            // checksum may change.
            Assert.Equal(plain.Select(l => l.Substring(0, 9)), encrypted.Select(l => l.Substring(0, 9)));
            // plain[1] is the second data record, at address 16.
            Assert.NotEqual(plain[1], encrypted[1]);
            // The end record has no data, so it stays ":00000001FF".
            Assert.Equal(plain.Last(), encrypted.Last());
            Assert.False(File.Exists(boardImage));
        }

        [Fact]
        public void Download_OfAPrbhex_OnThePortInTheBox_FlashesThePlainData()
        {
            settings.Write("User_address", WriteHex("firmware.hex-c", data));
            settings.Write("User_Com", "/dev/ttyUSB0");
            Open();
            Click("btn_Download");
            // The first click makes firmware.prbhex; the second sends it, and the board must
            // receive the plain bytes.
            Find<TextBox>("tb_Address").Text = Path.Combine(folder, "firmware.prbhex");
            Click("btn_Download");
            Assert.Equal("Downloaded Successfully", Status());
            Assert.Equal(Flashed(data), File.ReadAllBytes(boardImage));
        }

        [Fact]
        public void Download_OnTheCompanionToolsRequest_ReportsStatus10_AndExits()
        {
            settings.Write("User_address", WriteHex("firmware.hex", data));
            Open();
            // Writing Download 1 after the form opens is the companion tool's request.
            settings.Write("Download", "1");
            // Up to 300 rounds of 50 ms, about 15 s, of message handling until Status reaches 10
            // or 20.
            for (int i = 0; i < 300 && settings.Read("Status") != "10" && settings.Read("Status") != "20"; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal("10", settings.Read("Status"));
            // The form must clear the request once it has served it.
            Assert.Equal("0", settings.Read("Download"));
            Assert.Equal(Flashed(data), File.ReadAllBytes(boardImage));
            Assert.False(form.Visible);
        }

        [Fact]
        public void UpdateLibrary_CopiesLibPRC_OrSaysWhatIsMissing()
        {
            // The folder whose presence marks PRCLAB as installed.
            string prclab = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PishRobot", "PRCLAB", "firmware");
            // Removing the folder first gives the not-installed case.
            if (Directory.Exists(prclab))
                Directory.Delete(prclab, true);
            Open();
            Click("updatelibrary");
            Assert.Equal("PRCLAB is not installed", Status());

            Directory.CreateDirectory(prclab);
            Click("updatelibrary");
            Assert.Equal("Updated Successfully", Status());
            // The copy comes from the current directory, which the constructor set to the build
            // folder.
            Assert.Equal(File.ReadAllBytes("libPRC.a"), File.ReadAllBytes(Path.Combine(prclab, "libPRC.a")));

            // The empty temp folder has no libPRC.a.
            Directory.SetCurrentDirectory(folder);
            Click("updatelibrary");
            Assert.Equal("Library not found", Status());
        }

        [Fact]
        public void Download_RefusesAnEmptyPath_AndAFileThatIsNotHex()
        {
            Open();
            Find<TextBox>("tb_Address").Text = "";
            Click("btn_Download");
            Assert.Equal("Select a Hex file", Status());

            string notHex = Path.Combine(folder, "notes.hex");
            // A file whose first line Read rejects must be refused like an empty path.
            File.WriteAllText(notHex, "not a record\n");
            Find<TextBox>("tb_Address").Text = notHex;
            Click("btn_Download");
            Assert.Equal("Select a Hex file", Status());
            Assert.False(File.Exists(boardImage));
        }

        [Fact]
        public void Download_OnANamedPort_ReportsAPortThatFailsToOpen_AndRefusesNoSelection()
        {
            settings.Write("User_address", WriteHex("firmware.hex", data));
            settings.Write("User_Com", "/dev/ttyUSB9");
            Open();
            ComboBox box = Find<ComboBox>("cmb_com");
            Click("btn_Download");
            // The status must show the message of the same exception that opening /dev/ttyUSB9
            // throws here.
            Assert.Equal(Assert.ThrowsAny<Exception>(() => new SerialPort("/dev/ttyUSB9").Open()).Message, Status());
            // The failing port is dropped from the settings, and the box falls back to Auto
            // Search.
            Assert.Equal("", settings.Read("User_Com"));
            Assert.Equal("Auto Search", box.Text);

            // Reversed data gives a different image, so the check below proves a new download
            // happened after the error.
            byte[] other = data.Reverse().ToArray();
            Find<TextBox>("tb_Address").Text = WriteHex("other.hex", other);
            Click("btn_Download");
            Assert.Equal(Flashed(other), File.ReadAllBytes(boardImage));

            // Selecting an item and then clearing the selection leaves the box with no selected
            // item while its text names a port that is not in the list.
            box.SelectedIndex = 0;
            box.SelectedIndex = -1;
            box.Text = "/dev/ttyACM7";
            Click("btn_Download");
            Assert.Equal("Select a COM Port", Status());
        }
    }
}
