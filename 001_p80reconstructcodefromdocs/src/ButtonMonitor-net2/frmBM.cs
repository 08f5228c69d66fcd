/*
 * Runs a hidden tray application that watches for a USB card reader with hardware buttons and
 * turns button presses into configured actions. The constructor holds a named mutex so only one
 * instance runs, loads settings and language strings, builds the tray menus and calls
 * CheckIfRENNOTIXButtonPresent. That method finds the HID button device and the reader's drive
 * letters by VID/PID. While a reader is present, a background thread polls every 400 ms for drives
 * gaining or losing media and updates the tray text. Device-change window messages rerun
 * detection, and button events are marshalled to the UI thread and dispatched through
 * DoSettAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.LanguageEngineLib;
using RENNOTIX.Utilites;
using IOIHIDLib;
using IOIUSBLib;
using Microsoft.Win32;

namespace ButtonMonitor_net2
{
    public class frmBM : Form
    {
        private delegate void OnDeviceArrived();

        private delegate void OnDeviceRemoved();
        
        #region Variables
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labAbout1;
        private System.Windows.Forms.Label labAbout2;
        private System.Windows.Forms.Button cmdOk;
        private System.Windows.Forms.NotifyIcon NITrayIcon;
        private System.Windows.Forms.ContextMenuStrip cmMainMenu;
        private System.Windows.Forms.ToolStripMenuItem MIAbout;
        private System.Windows.Forms.ToolStripMenuItem MIChangeStorage;
        private System.Windows.Forms.ToolStripMenuItem MILanguage;
        private System.Windows.Forms.ToolStripMenuItem exitforToolStripMenuItem;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// HID button device found by FindButtonDrive. It stays null until a matching VID/PID is
        /// found, and it is reset to null when the device reports removal.
        /// </summary>
        IOIHIDLib.RENNOTIXButtonDevice m_oRENNOTIXButtonDevice = null;

        private string appver;

        private LanguageEngine LE;

        private string Media_Inserted = "";
        private string Media_Not_Inserted = "";
        private string No_Device_Found = "";

        /// <summary>
        /// True while at least one reader drive is known. It keeps the polling loop running and
        /// chooses between the media texts and No_Device_Found in the tray.
        /// </summary>
        private bool bEnabled = false;
        
        private string localpath = "";

        private settings sett;

        private Thread Th_FindButtonPress = null;

        private event OnDeviceRemoved ondeviceremoved;

        private event OnDeviceArrived ondevicearrived;

        /// <summary>
        /// Drive letters of the reader, stored without the trailing backslash (for example "E:").
        /// FindButtonDrive rebuilds this list on every detection.
        /// </summary>
        private List<string> Readerdriveletters = new List<string>();

        /// <summary>
        /// Subset of Readerdriveletters whose media is currently ready. FindReadyDrives maintains
        /// it, and the launchers build their card arguments from it.
        /// </summary>
        private List<string> ReaderdriveReady = new List<string>();

        /// <summary>
        /// Optical drives in drive enumeration order. DoSettAction uses index 0 for "odd1" and
        /// index 1 for "odd2".
        /// </summary>
        private List<MCICDROM> CdRoms = new List<MCICDROM>();

        /// <summary>
        /// Kept as a field so the named mutex stays owned for the life of the form, which blocks a
        /// second instance.
        /// </summary>
        private Mutex myMutex;
        
        public frmBM()
        {
            bool create_new;
            this.myMutex = new Mutex(true, "RENNOTIX_Button_Monitor", out create_new);
            // Another process already owns the mutex. Environment.Exit ends this process at once
            // instead of waiting for a message loop.
            if (!create_new)
            {
                Application.Exit();
                Environment.Exit(0);
            }

            localpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
            sett = settings.Read();

            // When there is a first argument other than "-a", startup continues only if the
            // settings enable starting with Windows.
            if (Environment.GetCommandLineArgs().Length > 1 && Environment.GetCommandLineArgs()[1].ToLower() != "-a")
                if (!sett.AutoStartWithWindows)
                {
                    Application.Exit();
                    Environment.Exit(0);
                }

            InitializeComponent();

            appver = " " + Application.ProductVersion;
            LE = LanguageEngine.Read();
            UpdateUI();

            ToolStripMenuItem newMenuItem ;
            // One menu item per available language. The Tag holds the LanguageEngineInfo that
            // mi_Click applies, and the current language starts checked.
            foreach (LanguageEngineInfo lei in LE.AvalibleLanguages)
            {
                newMenuItem = new ToolStripMenuItem(lei.DisplayName);
                newMenuItem.Click += new EventHandler(this.mi_Click);
                newMenuItem.Tag = lei;
                if (lei.DisplayName == LE.CurrentLanguage.DisplayName)
                    newMenuItem.Checked = true;
                MILanguage.DropDownItems.Add(newMenuItem);
            }
            // Init
            this.Font = SystemFonts.DialogFont;
            foreach (Control control in this.Controls)
            {
                control.Font = SystemFonts.MessageBoxFont;
            }

            this.ondeviceremoved +=new OnDeviceRemoved(frmBM_OnDeviceRemoved);
            this.ondevicearrived +=new OnDeviceArrived(frmBM_OnDeviceArrived);

            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.frmBM_PowerModeChanged);

            //load application icon
            if (System.IO.File.Exists(localpath + "App.ico"))
            {
                NITrayIcon.Icon = new Icon(localpath + "App.ico");
                this.Icon = NITrayIcon.Icon;
            }
            else
                NITrayIcon.Icon = this.Icon;


            ToolStripMenuItem lm;
            // Only buttons marked CanConfig get a storage menu entry.
            // buttonToolStripMenuItem_Click later matches the clicked entry back to its button by
            // display name.
            foreach (ButtonInfo bi in sett.ButtonsInfo)
            {
                if (bi.CanConfig)
                {
                    lm = new ToolStripMenuItem(bi.DisplayName);
                    lm.Click += new EventHandler(this.buttonToolStripMenuItem_Click);
                    MIChangeStorage.DropDownItems.Add(lm);
                }
            }
            if (MIChangeStorage.DropDownItems.Count == 0)
                MIChangeStorage.Visible = false;

            // Runs the first detection before the form is shown, so the tray text and polling
            // thread reflect devices already plugged in.
            CheckIfRENNOTIXButtonPresent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (NITrayIcon != null)
                NITrayIcon.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Form data and UI
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBM));
            this.labAbout1 = new System.Windows.Forms.Label();
            this.labAbout2 = new System.Windows.Forms.Label();
            this.cmdOk = new System.Windows.Forms.Button();
            this.NITrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmMainMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MIAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.MIChangeStorage = new System.Windows.Forms.ToolStripMenuItem();
            this.MILanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.exitforToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cmMainMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labAbout1
            // 
            resources.ApplyResources(this.labAbout1, "labAbout1");
            this.labAbout1.Name = "labAbout1";
            // 
            // labAbout2
            // 
            resources.ApplyResources(this.labAbout2, "labAbout2");
            this.labAbout2.Name = "labAbout2";
            // 
            // cmdOk
            // 
            resources.ApplyResources(this.cmdOk, "cmdOk");
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // NITrayIcon
            // 
            this.NITrayIcon.ContextMenuStrip = this.cmMainMenu;
            resources.ApplyResources(this.NITrayIcon, "NITrayIcon");
            // 
            // cmMainMenu
            // 
            this.cmMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MIAbout,
            this.MIChangeStorage,
            this.MILanguage,
            this.exitforToolStripMenuItem});
            this.cmMainMenu.Name = "cmMainMenu";
            resources.ApplyResources(this.cmMainMenu, "cmMainMenu");
            // 
            // MIAbout
            // 
            this.MIAbout.Name = "MIAbout";
            resources.ApplyResources(this.MIAbout, "MIAbout");
            this.MIAbout.Click += new System.EventHandler(this.MIAbout_Click);
            // 
            // MIChangeStorage
            // 
            this.MIChangeStorage.Name = "MIChangeStorage";
            resources.ApplyResources(this.MIChangeStorage, "MIChangeStorage");
            // 
            // MILanguage
            // 
            this.MILanguage.Name = "MILanguage";
            resources.ApplyResources(this.MILanguage, "MILanguage");
            // 
            // exitforToolStripMenuItem
            // 
            this.exitforToolStripMenuItem.Name = "exitforToolStripMenuItem";
            resources.ApplyResources(this.exitforToolStripMenuItem, "exitforToolStripMenuItem");
            this.exitforToolStripMenuItem.Click += new System.EventHandler(this.MIExit_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // frmBM
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.labAbout2);
            this.Controls.Add(this.labAbout1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmBM";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.frmBM_Load);
            this.Resize += new System.EventHandler(this.frmBM_Resize);
            this.cmMainMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Pulls every visible string from the language engine by key and appends the version to
        /// the first about label. It also refreshes the cached media strings and the tray text, so
        /// a language change takes effect everywhere.
        /// </summary>
        private void UpdateUI()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBM));
            labAbout1.Text = LE.GetLanguageString("0003") + " " + LE.GetLanguageString("0004");
            labAbout2.Text = LE.GetLanguageString("0005") + " RENNOTIX";
            cmdOk.Text = LE.GetLanguageString("0002");
            MIAbout.Text = LE.GetLanguageString("0001");
            MIChangeStorage.Text = LE.GetLanguageString("0011");
            MILanguage.Text = LE.GetLanguageString("0020");
            this.Text = LE.GetLanguageString("0001");
            Media_Inserted = LE.GetLanguageString("0006");
            Media_Not_Inserted = LE.GetLanguageString("0007");
            No_Device_Found = LE.GetLanguageString("0008");
            labAbout1.Text += appver;
            UpDateTrayText();
        }

        /// <summary>
        /// Makes the language items behave as a single choice: all are unchecked, then the clicked
        /// one is checked and its Tag becomes the current language.
        /// </summary>
        private void mi_Click(object sender,EventArgs e)
        {
            foreach (ToolStripMenuItem tmsm in MILanguage.DropDownItems)
                if (tmsm.Checked) { tmsm.Checked = false; };
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            mi.Checked = true;
            LE.CurrentLanguage = (LanguageEngineInfo)mi.Tag;
            UpdateUI();
        }
        
        /// <summary>
        /// Actions are matched case-insensitively. Unknown actions without a "file:" prefix do
        /// nothing.
        /// </summary>
        private void DoSettAction(string action)
        {
            switch (action.ToLower())
            {
                case "odd1":
                    if (CdRoms.Count > 0)
                        CdRoms[0].ToggleTray();
                    break;
                // With only one optical drive, "odd2" falls back to the first drive.
                case "odd2":
                    if (CdRoms.Count > 1)
                        CdRoms[1].ToggleTray();
                    else if (CdRoms.Count > 0)
                        CdRoms[0].ToggleTray();
                    break;
                case "vistabackup":
                    LaunchVistaBackUp();
                    break;
                case "photoframe":
                    LaunchPhotoFrame();
                    break;
                case "smartcopy":
                    LaunchSmartCopy();
                    break;
                case "pbautobackup":
                    LaunchAutoBackup("/BKP");
                    break;
                case "audioplaylistmaker":
                    LaunchPlayListMaker();
                    break;
                default:
                    if (action.ToLower().StartsWith("file:"))
                    {
                        // The whole action is lowercased before the prefix is removed. A path
                        // without ":\" is taken relative to the executable folder, so
                        // "file:tools\x.exe" becomes "<exe folder>\tools\x.exe".
                        action = action.ToLower().Replace("file:", "");
                        if (!action.Contains(@":\"))
                            action = Path.GetDirectoryName(Application.ExecutablePath) + "\\" + action;
                        LaunchProg(action, "", false);
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// After the system resumes from sleep, the first reader drive is queried again through a
        /// device path such as \\.\E:.
        /// </summary>
        private void frmBM_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume && Readerdriveletters.Count > 0)
            {
                IOIUSBLib.USB.GetHomeServerButtonState(@"\\.\" + Readerdriveletters[0]);
            }
        }

    #region Internal Functions

        private void frmBM_Resize(object sender, EventArgs e)
        {
            if ( System.Windows.Forms.FormWindowState.Minimized == this.WindowState )
            {
                this.Hide() ;
            }
        }

        private void frmBM_Load(object sender, EventArgs e)
        {
            this.Hide();
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Holding exactly Ctrl+Shift+Alt while clicking OK resets the stored user settings before
        /// the window is hidden.
        /// </summary>
        private void cmdOk_Click(object sender, EventArgs e)
        {
            if (Control.ModifierKeys == (Keys.Shift | Keys.Control | Keys.Alt))
            {
                sett.Clean();
                MessageBox.Show("The User setings have been reset");
            }

            this.Hide();
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        /// <summary>
        /// Clearing bEnabled stops the polling thread after its current sleep.
        /// </summary>
        private void MIExit_Click(object sender, EventArgs e)
        {
            bEnabled = false;
            this.Close();
        }

        private void MIAbout_Click(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Message 537 with WParam 32768 raises ondevicearrived, and with WParam 32772 raises
        /// ondeviceremoved. Both paths rerun detection. Every message still reaches base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 537)
            {
                switch ((int)m.WParam)
                {
                    case 32768:
                        if (this.ondevicearrived != null)
                        {
                            this.ondevicearrived();
                        }
                        break;
                    case 32772:
                        if (this.ondeviceremoved != null)
                        {
                            this.ondeviceremoved();
                        }
                        break;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Returns the text between the first start and the next end after it, or "" when either is
        /// missing. For example, "USB\VID_1234&amp;PID_5678&amp;REV_01\X" with "PID_" and "\" gives
        /// "5678&amp;REV_01". An empty start matches at position 0.
        /// </summary>
        private string MidString(string str, string start, string end)
        {
            try
            {
                int ii = str.IndexOf(start);
                int jj = str.IndexOf(end, ii);

                return str.Substring(ii + start.Length, jj - ii - start.Length);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Compares each reader drive's readiness with ReaderdriveReady. It updates the tray and
        /// calls CardDetect only when a drive's state changes. Any exception ends the pass quietly,
        /// and the next poll tries again.
        /// </summary>
        private void FindReadyDrives()
        {
            try
            {
                foreach (string item in Readerdriveletters)
                {
                    if (item != "")
                    {
                        DriveInfo dr = new DriveInfo(item);

                        if (dr.IsReady)
                        {
                            if (!ReaderdriveReady.Contains(item))
                            {
                                ReaderdriveReady.Add(item);

                                UpdateRENNOTIXButtonEnabled();
                                CardDetect(item, true);
                            }
                        }
                        else
                        {
                            if (ReaderdriveReady.Contains(item))
                            {
                                ReaderdriveReady.Remove(item);

                                UpdateRENNOTIXButtonEnabled();
                                CardDetect(item, false);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the HID button device by trying each configured VID/PID in order, then classifies
        /// all drives. Removable drives whose USB instance ID carries a configured VID/PID become
        /// reader drives, and optical drives are added to CdRoms.
        /// </summary>
        private void FindButtonDrive()
        {
            if (m_oRENNOTIXButtonDevice == null)
            {
                foreach (string itemVidPid in sett.VidsPids)
                {
                    m_oRENNOTIXButtonDevice = IOIHIDLib.RENNOTIXButtonDevice.FindRENNOTIXButton(itemVidPid);
                    if (m_oRENNOTIXButtonDevice != null)
                    {
                        m_oRENNOTIXButtonDevice.OnDeviceRemoved += new EventHandler(this.m_oRENNOTIXButtonDevice_OnDeviceRemoved);
                        m_oRENNOTIXButtonDevice.OnButtonChanged += new RENNOTIXButtonChangedEventHandler(this.m_oRENNOTIXButtonDevice_OnButtonChanged);
                        break;
                    }
                }             
            }

            DriveInfo[] drives = DriveInfo.GetDrives();
            this.Readerdriveletters.Clear();
            string instanceID;
            string vidPid;
            foreach (DriveInfo d in drives)
            {
                switch (d.DriveType)
                {
                    case DriveType.Removable:
                        instanceID = IOIUSBLib.USB.InstanceIDFromDriveLetter(d.Name.TrimEnd(new char[] { '\\' }));
                        if (instanceID != "")
                        {
                            // VID and PID are joined without separators. For example,
                            // "USB\VID_1234&PID_5678&REV_01\X" gives "1234" plus "5678&REV_01",
                            // and the cut at "&" leaves "12345678", which is compared
                            // case-insensitively with the settings.
                            vidPid = MidString(instanceID, "VID_", "&");
                            vidPid += MidString(instanceID, "PID_", @"\");
                            if (vidPid.Contains("&"))
                                vidPid = MidString(vidPid, "", "&");

                            foreach (string itemVidPid in sett.VidsPids)
                                if (itemVidPid.ToLower() == vidPid.ToLower())
                                {
                                    if (!this.Readerdriveletters.Contains(d.Name.TrimEnd(new char[] { '\\' })))
                                    {
                                        this.Readerdriveletters.Add(d.Name.TrimEnd(new char[] { '\\' }));
                                    }
                                    break;
                                }
                        }
                        break;
                    case DriveType.CDRom:
                        MCICDROM cd = new MCICDROM();
                        cd.DriveLetter = d.Name.Substring(0, 1);
                        this.CdRoms.Add(cd);
                        break;
                }
            }
            // If the button device exists but no drive matched by VID/PID, every removable drive
            // except A: is treated as a reader drive.
            if ((this.Readerdriveletters.Count == 0) && (m_oRENNOTIXButtonDevice != null))
            {
                foreach (DriveInfo d in drives)
                {
                    if (d.DriveType == DriveType.Removable)
                    {
                        if (d.Name.TrimEnd(new char[] { '\\' }) != "A:")
                        {
                            if (!this.Readerdriveletters.Contains(d.Name.TrimEnd(new char[] { '\\' })))
                            {
                                this.Readerdriveletters.Add(d.Name.TrimEnd(new char[] { '\\' }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device events may arrive on another thread, so the handler re-invokes itself on the UI
        /// thread. Actions run only when the session is the console session.
        /// </summary>
        private void m_oRENNOTIXButtonDevice_OnButtonChanged(object sender, RENNOTIXButtonChangedEventArgs args)
        {
            if (this.InvokeRequired)
            {
                RENNOTIXButtonChangedEventHandler handler = new RENNOTIXButtonChangedEventHandler(m_oRENNOTIXButtonDevice_OnButtonChanged);
                this.Invoke(handler, sender, args);
                return;
            }

            if (RENNOTIXUtils.GetIsRunningLocally())
            {
                // The highest pressed button wins. For example, buttons 2 and 5 set together give
                // Btn 5. Every ButtonInfo with that number runs its action.
                int Btn = 0;

                if (args.Button.rennotixButton1)
                    Btn = 1;
                if (args.Button.rennotixButton2)
                    Btn = 2;
                if (args.Button.rennotixButton3)
                    Btn = 3;
                if (args.Button.rennotixButton4)
                    Btn = 4;
                if (args.Button.rennotixButton5)
                    Btn = 5;
                if (args.Button.rennotixButton6)
                    Btn = 6;
                if (args.Button.rennotixButton7)
                    Btn = 7;
                if (args.Button.rennotixButton8)
                    Btn = 8;

                if (Btn != 0)
                    foreach (ButtonInfo bi in sett.ButtonsInfo)
                        if (bi.Button == Btn)
                            DoSettAction(bi.Action);
            }
        }

        private void m_oRENNOTIXButtonDevice_OnDeviceRemoved(object sender, EventArgs e)
        {
            // The device reference is dropped so the next FindButtonDrive searches for it again.
            m_oRENNOTIXButtonDevice = null;
            if(this.InvokeRequired)
            {
                EventHandler handler = new EventHandler(m_oRENNOTIXButtonDevice_OnDeviceRemoved);
                this.Invoke(handler, sender, e);
                return;
            }
        }

        /// <summary>
        /// Body of the background polling thread. It checks drive readiness every 400 ms until
        /// bEnabled turns false.
        /// </summary>
        private void FindButtonPress()
        {
            while (bEnabled)
            {
                FindReadyDrives();
                System.Threading.Thread.Sleep(400);
            }
        }

        /// <summary>
        /// Runs detection, then enables polling when at least one reader drive exists. A new thread
        /// starts only when none is alive, so repeated device events do not stack threads.
        /// </summary>
        private void CheckIfRENNOTIXButtonPresent()
        {
            FindButtonDrive();

            if (Readerdriveletters.Count >= 1)
            {
                this.bEnabled = true;

                if (((this.Th_FindButtonPress == null) || !this.Th_FindButtonPress.IsAlive))
                {
                    this.Th_FindButtonPress = new System.Threading.Thread(new System.Threading.ThreadStart(this.FindButtonPress));
                    this.Th_FindButtonPress.Start();
                }
            }
            else if (Readerdriveletters.Count < 1)
            {
                bEnabled = false;
            }

            UpdateRENNOTIXButtonEnabled();
        }

        /// <summary>
        /// Re-raises itself on the UI thread when called from elsewhere, so detection always runs
        /// on the form's thread.
        /// </summary>
        private void frmBM_OnDeviceRemoved()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.ondeviceremoved);
                return;
            }
            CheckIfRENNOTIXButtonPresent();
        }

        private void frmBM_OnDeviceArrived()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(this.ondevicearrived);
                return;
            }
            CheckIfRENNOTIXButtonPresent();
        }

        private void UpdateRENNOTIXButtonEnabled()
        {
            UpDateTrayText();
        }

        private void irc_OnDriveChanged()
        {
            CheckIfRENNOTIXButtonPresent();
        }

        /// <summary>
        /// Lists the ready drives, for example ["E:", "F:"] builds "E: ,F: ,". Trimming trailing
        /// spaces and commas leaves "E: ,F:", which follows Media_Inserted.
        /// </summary>
        private void UpDateTrayText()
        {
            if (bEnabled)
            {
                string sDrives = "";
                foreach (string item in ReaderdriveReady)
                {
                    sDrives += item + " ,";
                }

                if (sDrives != "")
                    NITrayIcon.Text = Media_Inserted + " " + sDrives.TrimEnd(new char[] { ' ', ',' });
                else
                    NITrayIcon.Text = Media_Not_Inserted;
            }
            else
                NITrayIcon.Text = No_Device_Found;
        }

        /// <summary>
        /// Maps the reader's inquiry string for a drive letter to a card code: 0 CF, 1 MS, 2 SM/xD,
        /// 3 SD/MMC, and 9 for anything else.
        /// </summary>
        private int GetCardType(string dl)
        {
            int CT = 9;
            string cardtype = IOIUSBLib.USB.GetIOIINQUIRY(@"\\.\" + dl + @":\");
            switch (cardtype)
            {
                case "CF/MicroDrive":
                case "Compact Flash":
                case "RENNOTIX-CFC":
                    CT = 0;
                    break;
                case "MS/MsPro":
                case "MS/MS-Pro":
                case "RENNOTIX-MSC":
                    CT = 1;
                    break;
                case "SM/xD-Picture":
                case "RENNOTIX-SMC":
                    CT = 2;
                    break;
                case "SD/MMC":
                case "RENNOTIX-MMC":
                    CT = 3;
                    break;
                default:
                    CT = 9;
                    break;
            }
            return CT;
        }

        /// <summary>
        /// Launches the first existing executable from a fixed list of install paths. The button
        /// passes "/BKP" and the settings menu passes no arguments. If none exists, a message box
        /// is shown instead.
        /// </summary>
        private void LaunchAutoBackup(string arguments)
        {
            string[] options = { @"C:\Program Files (x86)\Packard Bell\AutoBackup\AutoBackup.exe"
                                ,@"C:\Program Files\Calmelix Bell\AutoBackup\AutoBackup.exe"
                                ,@"C:\Program Files (x86)\Packard Bell\AutoBackup\AutoBackup.exe"
                                ,@"C:\Program Files\Calmelix Bell (x86)\AutoBackup\AutoBackup.exe"
                                ,@"C:\Program Files\Calmelix Bell\Calmelix Bell Software Suite\AutoBackup.exe"
                                ,@"C:\Program Files (x86)\Packard Bell\Calmelix Bell Software Suite\AutoBackup.exe"
                                ,@"C:\Program Files (x86)\Packard Bell\Software Suite SE\SoftSuiteSE.exe"
                                ,@"C:\Program Files\Calmelix Bell\Software Suite SE\SoftSuiteSE.exe"};

            string target = "";
            foreach (string item in options)
                if (File.Exists(item))
                {
                    target = item;
                    break;
                }

            if (target != "")
            {
                LaunchProg(target, arguments, false);
            }
            else
            {
                MessageBox.Show("Calmelix Bell AutoBackup Not Found!");
            }
        }

        private void LaunchPlayListMaker()
        {
            string target = localpath + "AudioPlayListMaker.exe";
            string argument = "";
            foreach (string item in ReaderdriveReady)
            {
                if (item != "")
                {
                    // Each ready drive adds "-s", its card code and its letter. For example, drive
                    // "E:" holding an SD card adds "-s3E ".
                    argument = argument + "-s" + GetCardType(item.Substring(0,1)).ToString() + item.Substring(0, 1) + " ";
                }
            }
            LaunchProg(target, argument, false);
        }

        private void LaunchSmartCopy()
        {
            string target = localpath + "SmartCopy.exe";
            string argument = "";
            foreach (string item in ReaderdriveReady)
            {
                if (item != "")
                {
                    argument = argument + "-s" + GetCardType(item.Substring(0, 1)).ToString() + item.Substring(0, 1) + " ";
                }
            }
            // With no ready card, SmartCopy gets "-j00" instead of an empty argument list.
            if (argument == "")
            argument = "-j00";
            LaunchProg(target, argument, false);
        }

        /// <summary>
        /// Works as a toggle. If PhotoFrame processes are running, each one is asked to close and
        /// killed if the request fails. Otherwise a new PhotoFrame starts with the ready cards'
        /// arguments.
        /// </summary>
        private void LaunchPhotoFrame()
        {
            Process[] listProc = Process.GetProcessesByName("PhotoFrame");
            if (listProc.Length > 0)
            {
                try
                {
                    foreach (Process item in listProc)
                    {
                        if (!item.CloseMainWindow())
                            item.Kill();
                    }
                }
                catch (Exception)
                { }
            }
            else
            {
                string target = localpath + "PhotoFrame.exe";
                string argument = "";
                foreach (string item in ReaderdriveReady)
                {
                    if (item != "")
                    {
                        argument = argument + "-s" + GetCardType(item.Substring(0, 1)).ToString() + item.Substring(0, 1) + " ";
                    }
                }
                if (argument == "")
                    argument = "-j00";
                LaunchProg(target, argument, false);
            }
        }

        private void LaunchVistaBackUp()
        {
            string target = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\sdclt.exe";
            if (!File.Exists(target))
                target = Environment.ExpandEnvironmentVariables("%systemroot%\\Sysnative") + @"\sdclt.exe"; // Used for x86 Code running on x64
            LaunchProg(target, "", false);
        }

        /// <summary>
        /// Starts the program with the given arguments and reports any start failure in a message
        /// box instead of throwing. When Wait is true, it blocks the calling thread until the
        /// program exits.
        /// </summary>
        private void LaunchProg(string target, string arguments, bool Wait)
        {
            try
            {
                Process myProcess = new Process();
                myProcess.EnableRaisingEvents = false;
                myProcess.StartInfo.FileName = target;
                myProcess.StartInfo.Arguments = arguments;
                myProcess.Start();
                if (Wait)
                    myProcess.WaitForExit();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// On any card insertion or removal, it closes running PhotoFrame instances the same way
        /// LaunchPhotoFrame does, whatever the drive or direction.
        /// </summary>
        private void CardDetect(string drive, bool inserted)
        {
            Process[] listProc = Process.GetProcessesByName("PhotoFrame");
            if (listProc.Length > 0)
            {
                try
                {
                    foreach (Process item in listProc)
                    {
                        if (!item.CloseMainWindow())
                            item.Kill();
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Rounds part/whole as a percentage. For example, 1 of 3 gives 33.33 and then 33.
        /// Convert.ToInt32 rounds halves to even, so 1 of 8 gives 12. When whole is 0 the result is
        /// infinite or NaN, and the conversion throws.
        /// </summary>
        private int GetPercent(int part, int whole)
        {
            return System.Convert.ToInt32((double)part / whole * 100);
        }

        /// <summary>
        /// Opens the configuration mode of a helper: "-f" for PhotoFrame and SmartCopy, and no
        /// arguments for AutoBackup. Other actions do nothing.
        /// </summary>
        private void showSettings(string action)
        {
            switch (action.ToLower())
            {
                case "photoframe":
                    LaunchProg(localpath + "PhotoFrame.exe", "-f", false);
                    break;
                case "smartcopy":
                    LaunchProg(localpath + "SmartCopy.exe", "-f", false);
                    break;
                case "pbautobackup":
                    LaunchAutoBackup("");
                    break;
            }
        }

        /// <summary>
        /// Finds the button whose display name equals the clicked item's text, which the
        /// constructor set from that name, and opens its settings. The first match wins.
        /// </summary>
        private void buttonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem lm = (ToolStripMenuItem)sender;
            foreach (ButtonInfo item in sett.ButtonsInfo)
            {
                if (item.DisplayName == lm.Text)
                {
                    showSettings(item.Action);
                    break;
                }
            }
        }
    #endregion
    }
}
