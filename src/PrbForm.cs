/*
 * Loads an Intel HEX style firmware file into memory, optionally XOR-encoding or decoding its data
 * bytes, and sends it page by page over a serial port after a byte handshake with the device.
 * _Start is the entry for both the Download button and a background poll of the registry Download
 * value. It reloads the file through Open_filehex and _HexRead into Ex_Flash and _cnt, finds or
 * opens a port, and hands over to OpenComPortAndDownload, whose _Download state machine always
 * ends in onFinish. All of this runs on the UI thread and shares fields such as state, _inp, _cnt,
 * _lastPage, finish, Incomplete and SD_Com, which onFinish resets. Registry values remember the
 * chosen file and port and report progress through Status.
 */
using HexInIt;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

namespace PRB_Downloader
{
    public partial class PrbForm : Form
    {
        /// <summary>
        /// Each Read call returns one record from the open reader, and a null result ends the load
        /// loop in Open_filehex; in encryptor mode NewRecord and Write produce the encoded copy.
        /// </summary>
        private IntelHex _Hex = new IntelHex();
        /// <summary>
        /// Holds what is shared through the registry: User_address and User_Com remember the last
        /// file and port, Download is polled as a start request, and Status is written as 0 at
        /// startup, 5 when a transfer begins, 10 on success and 20 on failure.
        /// </summary>
        private Utility.ModifyRegistry.ModifyRegistry registry = new Utility.ModifyRegistry.ModifyRegistry();

        /// <summary>
        /// Scratch buffer for single-byte writes: index 0 carries sync echoes and the page count's
        /// low byte, 2 and 3 the current page number, 4 the page count's high byte, and 9 the 0xFF
        /// confirmation byte.
        /// </summary>
        private byte[] _data = new byte[10];
        /// <summary>
        /// One page as sent to the device; it is reused across pages and downloads, so bytes past
        /// the data on the last page are set only by the padding step in _Download.
        /// </summary>
        private byte[] _pageData = new byte[256];
        /// <summary>
        /// Data bytes of all type 0 records in file order, already decoded in decryptor mode.
        /// Record addresses are not used, so the bytes are packed back to back; each load and
        /// onFinish clear it.
        /// </summary>
        private List<byte> Ex_Flash = new List<byte>();
        /// <summary>
        /// Open only while Open_filehex runs; it is closed and nulled on both the normal and the
        /// error exits.
        /// </summary>
        private StreamReader _hexReader;
        /// <summary>
        /// Open only in encryptor mode, for the .prbhex file written next to a .hex-c input; every
        /// exit path of Open_filehex closes and nulls it.
        /// </summary>
        private StreamWriter _prbhexWriter;
        /// <summary>
        /// Last record returned by _HexRead; null marks the end of the file and stops the load
        /// loop.
        /// </summary>
        IntelHexStructure _record;

        /// <summary>
        /// Port names for auto search; _Start replaces this array with SerialPort.GetPortNames
        /// before scanning.
        /// </summary>
        private string[] _com = new string[10];
        /// <summary>
        /// Current port. It is recreated for each port tried, and onFinish or the error path in
        /// _Start closes and nulls it, so code outside a run must check it for null.
        /// </summary>
        public SerialPort SD_Com;

        /// <summary>
        /// _status, once set by Ping, stays true until onFinish or an error path clears it, so one
        /// good reply marks the port's later pings as found too.
        /// </summary>
        private bool _status = false, _found = false, finish = false;
        /// <summary>
        /// Incomplete marks a transfer that did not end with the success reply and makes onFinish
        /// report failure; _syncFailed marks an abort after four sync timeouts.
        /// </summary>
        bool Incomplete = false, _syncFailed = false;
        /// <summary>
        /// Counts read timeouts while waiting for 0x55 in state 0; _Download aborts at 4 and resets
        /// it, and onFinish zeroes it as well.
        /// </summary>
        private byte _numOfRetries = 0;

        /// <summary>
        /// True when the run came from the registry Download request, in which case onFinish exits
        /// the application after a success; the Download button sets it false.
        /// </summary>
        bool downloadStartedByPRCLAB;
        /// <summary>
        /// Last byte read from the port, shared by all handshake states and by Ping, so a later
        /// state can test a byte read by an earlier one.
        /// </summary>
        private byte _inp;
        /// <summary>
        /// Number of open-and-ping attempts per port during auto search.
        /// </summary>
        private byte Try_Num = 2;
        /// <summary>
        /// _cnt is the number of loaded data bytes and _lastPage is _cnt / 256. _Start clears _cnt, so
        /// every start reads the file again.
        /// </summary>
        private int _cnt, _padStart, pageNum, _lastPage, _comIndex;
        /// <summary>
        /// Handshake state of _Download: 0 sync, 2 send 0x55, 3 read reply, 4 send page count, 5
        /// wait for 0x3f, 6 send pages. It survives between calls and is reset to 0 by onFinish and
        /// by the error path in _Start.
        /// </summary>
        private byte state;
        /// <summary>
        /// Set by update_PrbFirmwareFolder whether or not the file exists.
        /// </summary>
        string firmwarePath;

        /// <summary>
        /// Chosen by Open_filehex from the extension: encryptorMode (.hex-c) writes an encoded copy
        /// and skips the download, decryptorMode (.prbhex) decodes bytes while loading, and
        /// encryptLastPage (any other extension but .hex) XORs the last page's padding and skips
        /// setting 0x80 in _data[1].
        /// </summary>
        bool encryptorMode, encryptLastPage, decryptorMode;

        public PrbForm()
        {
            InitializeComponent();

            registry.ReplaceSubkeyString("PRB DOWNLOADER", "PRCLAB DOWNLOADER 0.1V");
            registry.Write("Status", "0");
            // Restores the last file path; when nothing is stored the current directory with a
            // trailing backslash is used.
            tb_Address.Text = registry.Read("User_address");

            if (tb_Address.Text == "")
            {
                try
                {
                    tb_Address.Text = Directory.GetCurrentDirectory() + @"\"; // change initial Path
                }
                catch
                {
                    // Fallback when the current directory cannot be read.
                    tb_Address.Text = @"C:\";
                }
            }
            // Drops the single empty item added by the designer before the list is filled.
            cmb_com.Items.Clear();
            // Shows the last saved port, or Auto Search when none is saved; _Start treats the
            // exact text Auto Search as the request to scan every port.
            cmb_com.Text = registry.Read("User_Com");
            if (cmb_com.Text == "")
            {
                cmb_com.Text = "Auto Search";
            }
            cmb_com.Items.Add("Auto Search");
            // The saved port may be missing, in which case an empty item is added.
            cmb_com.Items.Add(registry.Read("User_Com") ?? "");
            
        }


        /// <returns>Return true if firmwares folder exists</returns>
        bool update_PrbFirmwareFolder()
        {
            // Builds <current directory>\firmwares\<PrbFirmwareVersion
            // resource>\prb-firmware.prbhex and stores it in firmwarePath even when the file is
            // absent.
            firmwarePath = Directory.GetCurrentDirectory() + @"\firmwares\" + Properties.Resources.ResourceManager.GetString("PrbFirmwareVersion") + @"\prb-firmware.prbhex";
            if (File.Exists(firmwarePath))
                return true;
            return false;
        }

        private void PrbForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The title shows the assembly name and version; any failure falls back to the
                // fixed title.
                AssemblyName name = Assembly.GetExecutingAssembly().GetName();
                Text = name.Name + " " + name.Version.ToString();
            }
            catch
            {
                Text = "PRB Downloader";
            }

            // Other extensions, such as .hex-c, reach Open_filehex through All files or by typing
            // into the path box.
            lfd.Filter = "Hex files (*.hex;*.prbhex)|*.hex;*.prbhex|All files (*.*)|*.*";

            // Polls the registry every 100 ms for a Download value of 1. The check and _Start run
            // on the UI thread through Invoke, which blocks this loop until the whole run returns;
            // the value is reset to 0 first so one request starts one run. Exceptions, for example
            // from Invoke while the form has no handle, are swallowed and polling goes on.
            Action receiveDownloadRequestFromPRCLAB = () =>
            {
                while (true)
                {
                    try
                    {
                        Invoke(new Action(() =>
                            {
                                if (registry.Read("Download") == "1")
                                {
                                    registry.Write("Download", "0");
                                    downloadStartedByPRCLAB = true;
                                    _Start();
                                }

                            }));
                    }
                    catch { }
                    Thread.Sleep(100);
                }
            };

            // Starts the loop asynchronously so the form's load can return; nothing waits for it
            // or stops it.
            receiveDownloadRequestFromPRCLAB.BeginInvoke(null, null);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // Seeds the dialog from the path box, or from the saved User_address when the box is
            // empty, split into folder and file name.
            lfd.FileName = ("*.hex;*.prbhex");
            lfd.InitialDirectory = Directory.GetCurrentDirectory() + @"\";
            string path;
            try
            {
                path = tb_Address.Text;
                if (path == null || path == "")
                    path = registry.Read("User_address");
                if (path == null || path == "")
                {
                    lfd.InitialDirectory = Directory.GetCurrentDirectory();
                }
                lfd.FileName = Path.GetFileName(path);
                lfd.InitialDirectory = Path.GetDirectoryName(path);
              
            }
            catch
            {
                path = @"C:\" + "*.hex";
            }
            // The chosen file is stored by lfd_FileOk, not here.
            lfd.ShowDialog();
            
        }

        /// <summary>
        /// Rebuilds the list on every click: the saved port first when one exists, then Auto
        /// Search, then the ports present now.
        /// </summary>
        private void cmb_com_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(registry.Read("User_Com")))
            {                
                cmb_com.Items.Clear();
                cmb_com.Items.Add("Auto Search");
                cmb_com.Items.AddRange(SerialPort.GetPortNames());
            }
            else
            {   
                cmb_com.Items.Clear();
                cmb_com.Items.Add(registry.Read("User_Com") ?? "");
                cmb_com.Items.Add("Auto Search");
                cmb_com.Items.AddRange(SerialPort.GetPortNames());
            }
        }

        private void btn_Download_Click(object sender, EventArgs e)
        {
            // A manual start clears the flag so that a success does not close the application.
            downloadStartedByPRCLAB = false;
            _Start();
        }

        private void lfd_FileOk(object sender, CancelEventArgs e)
        {
            // Persists the chosen path for the next launch and for registry-started runs.
            tb_Address.Text = lfd.FileName;
            registry.Write("User_address", tb_Address.Text);
        }

        private void cmb_com_SelectedIndexChanged(object sender, EventArgs e)
        {
            // _comIndex starts at 0 and only changes here; the manual branch of _Start refuses a
            // run when it is -1.
            _comIndex = cmb_com.SelectedIndex;
        }

        /// <summary>
        /// Loads the file named in the path box into Ex_Flash and _cnt, choosing the mode from the
        /// extension. It reads only when _cnt is 0, which _Start ensures. Any exception, such as a
        /// missing file, is shown in a message box and both streams are closed.
        /// </summary>
        private void Open_filehex()
        {
            if (_cnt == 0)
            {
                try
                {
                    string FileName = tb_Address.Text;
                    if (FileName == "")
                    {
                        FileName = lfd.FileName;
                    }
                    _hexReader = new StreamReader(FileName);
                    string fileExtension = Path.GetExtension(FileName).ToLower();

                    // All three modes are cleared first so that a previous file's mode cannot
                    // carry over.
                    decryptorMode = false;
                    encryptLastPage = false;
                    encryptorMode = false;

                    if (fileExtension == ".hex-c")
                    {
                        encryptorMode = true;
                        // The encoded copy goes next to the input with the extension changed to
                        // prbhex, replacing any file already there.
                        FileName = Path.ChangeExtension(FileName, "prbhex");
                        _prbhexWriter = new StreamWriter(FileName);
                    }
                    else if (fileExtension != ".hex")
                    {
                        if (fileExtension == ".prbhex")
                            decryptorMode = true;   // This firmware is encrypted
                        else
                            encryptLastPage = true;   // This firmware is not encrypted
                    }
                   
                    try
                    {
                        // The path is saved before reading, so it is stored even if the file then
                        // turns out to hold no data.
                        registry.Write("User_address", tb_Address.Text);
                        Ex_Flash.Clear();
                        // loop till end of the file
                        while (true)
                        {
                           _HexRead();
                            if (_record == null)
                            {
                                // For a .hex-c file the run ends here: the writer is closed and
                                // onFinish reports it like a successful download, including Status
                                // 10 and the exit when started by the registry, and _Start then
                                // skips the port work.
                                if (encryptorMode)
                                {
                                    if (_prbhexWriter != null)
                                    {
                                        _prbhexWriter.Close();
                                        _prbhexWriter = null;
                                    }
                                    finish = true;
                                    onFinish();
                                }
                                break;
                            }
                            lfd.Dispose();
                        }
                        // Integer division gives the number of full pages. _Download sends _lastPage
                        // + 1 pages, so a partial page is always included. For example, 1000 bytes
                        // give _lastPage = 3 and pages 0 to 3.
                        _lastPage = _cnt / 256;
                        if (_hexReader != null)
                        {
                            _hexReader.Close();
                            _hexReader = null;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        if (_hexReader != null)
                        {
                            _hexReader.Close();
                            _hexReader = null;
                        }
                        if (_prbhexWriter != null)
                        {
                            _prbhexWriter.Close();
                            _prbhexWriter = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    if (_hexReader != null)
                    {
                        _hexReader.Close();
                        _hexReader = null;
                    }
                    if (_prbhexWriter != null)
                    {
                        _prbhexWriter.Close();
                        _prbhexWriter = null;
                    }
                }
            }

        }

        void _decryptFile()
        { 

        }

        /// <summary>
        /// Reads one record and folds it into Ex_Flash. A null record ends loading, reported as an
        /// incorrect file when no data byte came before and as loaded otherwise. Only type 0
        /// records add bytes and advance _cnt.
        /// </summary>
        private void _HexRead()
        {
            _record = _Hex.Read(_hexReader);
            if (_record == null && _cnt == 0)
            {
                tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                tb_status.Text = "Incorrect Hex file";
                return;
            }
            else if (_record == null && _cnt != 0)
            {
                tb_status.BackColor = System.Drawing.Color.DeepSkyBlue;
                tb_status.Text = "File Loaded";
                return;
            }
            else if (_record.type == 0)
            {
                for (byte i = 0; i < _record.dataLen; i++)
                {
                    if(decryptorMode)
                        _record.data[i] ^= (byte)((_cnt ^ 2 + i) % 256);    // Decrypt

                    // Ex_Flash always receives the plain byte: decoded before the add in decryptor
                    // mode, encoded only after it in encryptor mode.
                    Ex_Flash.Add(_record.data[i]);

                    if(encryptorMode)
                        _record.data[i] ^= (byte)((_cnt ^ 2 + i) % 256);    // Encrypt
                }
                _cnt = _cnt + _record.dataLen;
            }
            // In encryptor mode every record goes to the .prbhex copy; data records are first
            // rebuilt from the encoded bytes, and other types are passed to Write without
            // rebuilding.
            if (encryptorMode)
            {
                if (_record.type == 0)
                    _Hex.NewRecord(_record.type, _record.address, _record.data, _record.dataLen);
                _Hex.Write(_prbhexWriter);
            }
               
        }

        /// <summary>
        /// Opens SD_Com, which the caller has created but not opened, and runs _Download on it.
        /// </summary>
        private void OpenComPortAndDownload()
        {
            try
            {
                cmb_com.Text = SD_Com.PortName;
                // Short timeout for the sync reads; state 5 raises it to 1000 ms.
                SD_Com.ReadTimeout = 100;
                SD_Com.Open();
                // DTR is set, cleared for 100 ms and set again, with another 100 ms wait, before
                // the handshake begins.
                SD_Com.DtrEnable = true;
                tb_status.BackColor = System.Drawing.Color.DeepSkyBlue;
                tb_status.Text = "Port Opened";
                // _Start begins a new run only while the button reads Download; onFinish and the
                // catch below restore it.
                btn_Download.Text = "Close Port";
                SD_Com.DtrEnable = false;
                Thread.Sleep(100);
                SD_Com.DtrEnable = true;
                Thread.Sleep(100);                        
                _Download();
            }
            catch (Exception ex)
            {
                tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                tb_status.Text = ex.Message;
                // Clearing the saved port makes the next run fall back to Auto Search.
                cmb_com.Text = "Auto Search";
                registry.Write("User_Com", "");
                // Also after a port lost during the download, the port is closed, the button freed
                // and the failure reported, so the next run can start.
                SD_Com.Close();
                btn_Download.Text = "Download";
                btn_Download.Enabled = true;
                registry.Write("Status", "20");
                _status = false; _found = false;
                System.Console.Beep();
            }
        }

        /// <summary>
        /// Runs the handshake and page transfer on the open port, looping through the state machine
        /// until finish is set or a failure breaks out, then always calls onFinish. If the port is
        /// not open nothing is sent and only the button is enabled again.
        /// </summary>
        private void _Download()
        {
            progressBar1.Value = 0;
            _numOfRetries = 0;
            if (SD_Com.IsOpen)
            {
                // Discards stale input and pending output before the handshake.
                SD_Com.ReadExisting();
                SD_Com.DiscardOutBuffer();
                registry.Write("Status", "5");
                // Remembers this port as the choice for later runs; onFinish restores the box from
                // it.
                registry.Write("User_Com", cmb_com.Text);
                btn_Download.Enabled = false;
                progressBar1.Step = 1;
                // Value is set to page numbers 0 to _lastPage, so Maximum equals the last page
                // number.
                progressBar1.Maximum = _lastPage;
                do
                {
                    // state 0: SYNC SD Programmer
                    if (state == 0)
                    {

                        try
                        {
                            Incomplete = false;
                            // The first byte may already be 0x55. A timeout here counts as a retry
                            // and leaves _inp at its previous value.
                            _inp = (byte)SD_Com.ReadByte();
                            if (_inp == 0x55)
                            {
                                state = 2;
                            }
                        }
                        catch (Exception)
                        {
                            state = 0;
                            Incomplete = true;
                            tb_status.BackColor = System.Drawing.Color.DarkCyan;
                            tb_status.Text = ("Trying to download (" + _numOfRetries.ToString() + ")");
                            _numOfRetries++;

                        }
                        // Echoes every byte other than 0x55 back and reads the next, until 0x55
                        // arrives or a read times out. After a first-read timeout, the earlier
                        // _inp is what gets echoed.
                        while (_inp != 0x55)
                        {
                            _data[0] = _inp;
                            SD_Com.Write(_data, 0, 1);
                            try
                            {
                                _inp = (byte)SD_Com.ReadByte();
                                if (_inp == 0x55)
                                {
                                    state = 2;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                state = 0;
                                _numOfRetries++;
                                break;
                            }
                        }
                        // Four timeouts abort with _syncFailed. onFinish then resets state but
                        // does not show the failure message, which depends on Incomplete.
                        if (_numOfRetries >= 4)
                        {
                            _numOfRetries = 0;
                            _syncFailed = true;
                            break;
                        }
                    }
                    // state 2: send 0x55
                    if (state == 2)
                    {
                        state = 3;
                        _data[0] = 0x55;
                        SD_Com.Write(_data, 0, 1);
                    }
                    // state 3: read reply
                    if (state == 3)
                    {
                        try
                        {
                            // Any byte moves on; state 4 decides whether it is accepted, and a
                            // timeout restarts sync.
                            _inp = (byte)SD_Com.ReadByte();
                            state = 4;
                        }
                        catch
                        {
                            state = 0;
                        }
                    }
                    // state 4: send page count
                    if (_inp == 0x5e || _inp == 0)
                    {
                        if (state == 4)
                        {

                            // The count sent is _lastPage, the highest page number, not the number
                            // of pages: for 1000 bytes it is 3 while pages 0 to 3 are sent. Only
                            // the low byte goes now; the high byte in _data[4] follows every page.
                            _data[4] = (byte)(_lastPage >> 8);
                            _data[0] = (byte)_lastPage;

                            if (!encryptLastPage)
                                _data[1] |= 0x80;

                            SD_Com.Write(_data, 0, 1);
                            state = 5;
                        }
                    }
                    // Any other reply sends the handshake back to sync.
                    else if (state == 4)
                        state = 0;
                    // state 5: read 0x3f
                    if (state == 5)
                    {
                        byte[] _reply = new byte[7];
                        // This longer timeout stays for the rest of the transfer, including each
                        // page's reply; OpenComPortAndDownload sets 100 ms again on the next run.
                        SD_Com.ReadTimeout = 1000;
                        // Reads up to 7 bytes and looks for 0x3f among them. A timeout before 0x3f
                        // sends the handshake back to sync.
                        for (int i = 0; i < 7; i++)
                        {
                            try
                            {
                                _inp = (byte)SD_Com.ReadByte();
                                _reply[i] = _inp;
                                // The loop does not stop at 0x3f: it reads on to 7 bytes or the
                                // next timeout, and that timeout then keeps state 6.
                                if (_inp == 0x3f)
                                {
                                    state = 6;
                                    SD_Com.BaudRate = 115200;
                                }
                            }
                            catch
                            {
                                if (state != 6)
                                    state = 0;
                                break;
                            }
                        }
                    }
                    // state 6: download
                    if (state == 6)
                    {
                        tb_status.BackColor = System.Drawing.Color.DeepSkyBlue;
                        tb_status.Text = ("Downloading...");
                        System.Console.Beep();
                        try
                        {
                            pageNum = 0;
                            // Sends pages 0 to _lastPage inclusive. Each page is the page number's
                            // high and low bytes, 256 data bytes, and the page count's high byte,
                            // followed by one reply byte.
                            while (pageNum < (_lastPage + 1))
                            {
                                for (int i = 0; i < 256; i++)
                                {
                                    int addressInFlash = pageNum * 256 + i;
                                    // Stops at the end of the data. The rest of _pageData keeps old
                                    // contents until the last-page padding below.
                                    if (addressInFlash >= _cnt)
                                        break;
                                    _pageData[i] = Ex_Flash[addressInFlash];
                                }
                                if (pageNum == _lastPage)
                                {
                                    // Padding starts at the first unused byte of the last page.
                                    // For 1000 bytes, _padStart is 232 and bytes 232 to 255 become 0xFF.
                                    // When _cnt is a multiple of 256, _padStart is 0 and the last page
                                    // is all padding.
                                    _padStart = _cnt % 256;
                                    for (int i = _padStart; i < 256; i++)
                                    {
                                        _pageData[i] = 255;
                                        // In this mode padding byte i becomes 0xFF ^ i, for
                                        // example 0xFF ^ 232 = 23 at index 232.
                                        if (encryptLastPage)
                                            _pageData[i] = (byte)(_pageData[i] ^ i);
                                    }
                                }
                                try
                                {
                                    // The page number goes high byte first, then low byte.
                                    _data[2] = (byte)(pageNum >> 8);
                                    _data[3] = (byte)pageNum;
                                    SD_Com.Write(_data, 2, 1);
                                    SD_Com.Write(_data, 3, 1);
                                }
                                catch
                                {
                                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                    tb_status.Text = ("Incomplete download (2)");
                                    System.Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    SD_Com.Write(_pageData, 0, 256); // send data
                                }
                                catch
                                {
                                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                    tb_status.Text = ("Incomplete download (3)");
                                    System.Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    SD_Com.Write(_data, 4, 1);
                                }
                                catch
                                {
                                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                    tb_status.Text = ("Incomplete download (4)");
                                    System.Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    _inp = (byte)SD_Com.ReadByte();
                                    // Progress shows the page just answered; with Maximum set to
                                    // _lastPage the bar is full at the last page.
                                    progressBar1.Value = pageNum;
                                }
                                catch
                                {
                                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                    tb_status.Text = ("Incomplete download (5)");
                                    System.Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                // 0x7e after the last page confirms success, and the host answers
                                // with two 0xFF bytes. Any other reply moves to the next page, and
                                // after the last page it ends the download as failed.
                                if (_inp == 0x7e && pageNum == _lastPage) // 2 times for download Confirmation
                                {
                                    _data[9] = 0xff;
                                    SD_Com.Write(_data, 9, 1);
                                    SD_Com.Write(_data, 9, 1);
                                    pageNum = 0;
                                    finish = true;
                                    break;
                                }
                                else
                                {
                                    pageNum++;
                                }
                            }
                            Incomplete = !finish;
                            if (Incomplete) { break; }
                        }
                        catch
                        {
                            tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                            tb_status.Text = ("Incomplete download (6)");
                            System.Console.Beep();
                            Incomplete = true;
                            break;
                        }
                        if (finish) { break; }
                    }
                }
                while (!finish);
                // Reached after success, sync abort or a failed transfer; onFinish resets the
                // shared state and reports the outcome.
                onFinish();
                
            }
            btn_Download.Enabled = true;
        }

        /// <summary>
        /// Raises DTR and reads one byte within the port's timeout, counting 0x39 or 0 as a device
        /// found. A timeout only updates the status text and returns the previous _status.
        /// </summary>
        private bool Ping()
        {
            SD_Com.DtrEnable = true;
            try
            {
                _inp = (byte)SD_Com.ReadByte();
                if (_inp == 0x39 || _inp == 0)
                {
                    _status = true;
                }
            }
            catch
            {
                tb_status.Text = "Searching for PRB...";
            }

            return _status;
        }

        /// <summary>
        /// Copies libPRC.a from the current directory into a fixed folder under the common
        /// application data path, overwriting any copy there. A missing folder or file throws to
        /// the outer catch, whose message becomes the status.
        /// </summary>
        private void updatelibrary_Click(object sender, EventArgs e)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PishRobot\PRCLAB\firmware";
            string libfile = Path.Combine(Directory.GetCurrentDirectory(), "libPRC.a");

            try
            {
                if (!Directory.Exists(folder))
                    throw new Exception("PRCLAB is not installed");

                if (!File.Exists(libfile))
                    throw new Exception("Library not found");

                try
                {
                    File.Copy(libfile, Path.Combine(folder, "libPRC.a"), true);
                    tb_status.BackColor = System.Drawing.Color.MediumSlateBlue;
                    tb_status.Text = ("Updated Successfully");
                }
                catch (Exception ex)
                {      
                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                    // Matches the beginning of the message text, so an access-denied message in
                    // another wording is shown as it is.
                    if (ex.Message.StartsWith("Access to the path"))
                        tb_status.Text = "Run as Administrator (No Access)";
                    else
                        tb_status.Text = ex.Message;
                    System.Console.Beep();
                }
            }
            catch (Exception ex)
            {      
                tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                tb_status.Text = ex.Message;
                System.Console.Beep();
            }
            // Beeps on every outcome, so a failure beeps twice.
            System.Console.Beep();
        }

        /// <summary>
        /// Points the path box at the bundled firmware file and saves it, but only when that file
        /// exists; otherwise the box keeps its text. An exception sets it to C:\.
        /// </summary>
        private void buttonDefault_Click(object sender, EventArgs e)
        {
            try
            {
                if (update_PrbFirmwareFolder())
                {
                    tb_Address.Text = firmwarePath;
                    registry.Write("User_address", tb_Address.Text);
                }
            }
            catch
            {

                tb_Address.Text = @"C:\";
            }
        }

        /// <summary>
        /// Entry point for both start routes. It refreshes the port list, reloads the file, then
        /// chooses auto search, a named port or an error message. A download runs only when data
        /// was loaded, the mode is not encryptor and the button still reads Download.
        /// </summary>
        void _Start()
        {
            cmb_com.Items.Clear();
            cmb_com.Items.Add("Auto Search");
            cmb_com.Items.AddRange(SerialPort.GetPortNames());

            _cnt = 0;
            if (tb_Address.Text != "")
            {
                Open_filehex();
            }

            if (!encryptorMode)
            {
                if (_cnt != 0)
                {
                    // Any other button text, such as Close Port during a run, makes the start do
                    // nothing.
                    if (btn_Download.Text == "Download")
                    {
                        if (cmb_com.Text == "Auto Search")
                        {
                            tb_status.BackColor = System.Drawing.Color.DarkSlateBlue;
                            tb_status.Text = ("Searching for PRB...");
                            // Scans from the last listed port to the first and stops at the first
                            // one that answers Ping.
                            _com = SerialPort.GetPortNames();
                            if (_com.Length == 0)
                            {
                                tb_status.BackColor = System.Drawing.Color.DarkSalmon;
                                tb_status.Text = ("Connect PRB to PC");
                                return;
                            }
                            try
                            {
                                int portIndex = _com.Length;
                                while (portIndex > 0)
                                {
                                    portIndex--;
                                    if (SD_Com != null)
                                    {
                                        SD_Com.Close();
                                        SD_Com = null;
                                    }
                                    // A fresh port at 115200 each time, after closing the previous
                                    // one.
                                    SD_Com = new SerialPort(_com[portIndex], 115200);

                                    if (SD_Com != null)
                                    {
                                        Thread.Sleep(1);

                                        if (!SD_Com.IsOpen)
                                        {
                                            // Each of the Try_Num attempts waits 100 ms, opens,
                                            // pings and closes the port again, so
                                            // OpenComPortAndDownload can reopen it. An exception
                                            // on open stops the attempts for this port and the
                                            // scan moves to the next.
                                            for (byte tryNum = 0; tryNum < Try_Num; tryNum++)
                                            {
                                                Thread.Sleep(100);
                                                try
                                                {
                                                    SD_Com.ReadTimeout = 100;
                                                    SD_Com.Open();
                                                    _found = Ping();
                                                    Thread.Sleep(1);
                                                    if (_found)
                                                    {
                                                        cmb_com.Text = SD_Com.PortName;
                                                    }
                                                    SD_Com.DtrEnable = false;
                                                    SD_Com.Close();

                                                }
                                                catch (Exception ex)
                                                {
                                                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                                    tb_status.Text = ex.Message;
                                                    System.Console.Beep();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    Thread.Sleep(1);
                                    if (_found)
                                    {
                                        break;
                                    }
                                }
                                if (_found)
                                {
                                    // SD_Com is still the found port, now closed, so it is
                                    // reopened for the transfer.
                                    OpenComPortAndDownload();
                                }
                                else
                                {
                                    tb_status.BackColor = System.Drawing.Color.DarkOrchid;
                                    tb_status.Text = ("No PRBs found!");
                                }
                            }
                            catch
                            {
                                // Any exception escaping the scan resets the shared transfer state
                                // and drops the port.
                                tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                tb_status.Text = ("Check Connection!");
                                cmb_com.Text = "Auto Search";
                                state = 0;
                                _padStart = 0;
                                _cnt = 0;
                                _lastPage = 0;
                                finish = false;
                                System.Console.Beep();
                                _status = false;
                                _found = false;
                                Incomplete = false;
                                SD_Com.Close();
                                SD_Com = null;

                                btn_Download.Text = "Download";
                            }

                        }
                        else if (cmb_com.Text != "")
                        {
                            // -1 comes only from a selection change that left no item selected.
                            if (_comIndex == -1)
                            {
                                tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                                tb_status.Text = ("Select a COM Port");
                                return;
                            }

                            if (SD_Com != null)
                            {
                                SD_Com.Close();
                                SD_Com = null;
                            }

                            // The box text is used directly as the port name.
                            SD_Com = new SerialPort(cmb_com.Text, 115200);

                            if (!SD_Com.IsOpen)
                            {
                                OpenComPortAndDownload();
                            }
                            
                        }
                        else
                        {
                            tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                            tb_status.Text = ("Select a Port Name");
                            System.Console.Beep();
                            return;
                        }

                    }
                  
                }
                else
                {
                    // _cnt is 0 when the box is empty, the file could not be read, or it held no
                    // data records.
                    tb_status.BackColor = System.Drawing.Color.DarkTurquoise;
                    tb_status.Text = ("Select a Hex file");
                    System.Console.Beep();
                }
                
            }
        }

        /// <summary>
        /// Ends every run and reports its outcome. When _syncFailed, Incomplete or finish is set it
        /// resets the transfer state, closes and drops SD_Com and restores the button text; then it
        /// reports failure with Status 20 or success with Status 10, and after a success started by
        /// the registry request it exits the application.
        /// </summary>
        void onFinish()
        {
            Ex_Flash.Clear();
            if (_syncFailed || Incomplete || finish)
            {
                
                // Restores the box to the saved port, which _Download wrote when the transfer
                // began.
                cmb_com.Text = registry.Read("User_Com");
                state = 0; _padStart = 0; _cnt = 0; _lastPage = 0; _syncFailed = false;
                _status = false; _found = false;
                if (SD_Com != null)
                {
                    SD_Com.Close();
                    SD_Com = null;
                }
                btn_Download.Text = "Download";
            }
            if (Incomplete)
            {
                Incomplete = false;
                tb_status.BackColor = System.Drawing.Color.DarkOrchid;
                tb_status.Text = ("Download Failed!");
                System.Console.Beep();
                registry.Write("Status", "20");
            }
            if (finish)
            {
                finish = false;
                tb_status.BackColor = System.Drawing.Color.MediumSlateBlue;
                tb_status.Text = ("Downloaded Successfully");
                System.Console.Beep();
                registry.Write("Status", "10");
                if (downloadStartedByPRCLAB)
                    Application.Exit();
            }
            // These resets happen on every call, even when no flag is set.
            _numOfRetries = 0;
            state = 0;
            btn_Download.Enabled = true;
        }
    }
}
