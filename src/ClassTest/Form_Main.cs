/*
 * Drives an RFID reader through `RFIDClass` from a tabbed Windows Forms screen. The reader is
 * configured on COM1 with the LEGIC scan function and then polled every five seconds for its
 * connection state. Each action (scanning UIDs, reading or writing tag memory, reading the LEGIC
 * personal ID) is a button that clears the shared `cancelread` flag and enables a timer. Every
 * tick of that timer advances the progress bar, calls `Reader_Identify`, and repeats until a tag
 * answers or `cancelread` is set. Each loop sets `cancelread` after finishing, and the Cancel
 * buttons or switching tabs also set it, so the next tick disables that loop's timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using caltatra.DevTools.Sound;  // for simple BeepFunction class
using CALTATRA.RFIDReader;  // includes the RFIDClass from caltatraDevTools.dll

namespace CALTATRA.ClassTest
{
    public class Form_Main : System.Windows.Forms.Form
    {

        /// <summary>
        /// Number of UID entries added to `uidlist` since the current scan started; it is used as
        /// the index just past the last entry when a repeated UID's counter is moved to the end.
        /// </summary>
        private int counterspointer;
        /// <summary>
        /// `i` is a loop index shared by the read tick and the write button; `ergeb` holds the last
        /// result code from the reader, where 0 is treated as success by every caller.
        /// </summary>
        private int i, ergeb;
        /// <summary>
        /// Static, so the newline-separated list of newly scanned UIDs is shared by all instances
        /// and is not cleared when a new scan starts.
        /// </summary>
        private static string OLD_UIDText="";
        private System.Windows.Forms.StatusBar StatusBar_Main;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItem_Program;
        private System.Windows.Forms.MenuItem menuItem_InitReader;
        private System.Windows.Forms.TabPage tabPage_Identify;
        private System.Windows.Forms.Button button_ReadTag;
        private System.Windows.Forms.Timer Timer_Scan;
        /// <summary>
        /// Shared stop flag for the scan, read and write timers; whichever of those timers is
        /// running disables itself on its next tick once this is true.
        /// </summary>
        private bool cancelread;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.ListBox listBox_UID;
        private System.Windows.Forms.TabControl tabControl_Main;
        private System.Windows.Forms.Timer Timer_CheckReader;
        private System.Windows.Forms.CheckBox checkBox_FilterUID;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.MenuItem menuItem_About;
        private System.Windows.Forms.Timer Timer_ReadText;
        private System.Windows.Forms.Timer Timer_WriteText;
        private System.Windows.Forms.TabPage tabPage_Settings;
        private System.Windows.Forms.NumericUpDown numericUpDown_Timeout;
        private System.Windows.Forms.Label label_Timeout;
        private System.Windows.Forms.MenuItem menuItem_Quit;
        /// <summary>
        /// Created once in the constructor and used by every handler, including `Dispose`, which
        /// closes its interface.
        /// </summary>
        private CALTATRA.RFIDReader.RFIDClass Reader; // caltatra reader class 
        private System.Windows.Forms.TabPage tabPage_ReadWrite;
        private System.Windows.Forms.Label label_Block;
        private System.Windows.Forms.NumericUpDown numeric_Block;
        private System.Windows.Forms.TextBox Edit_RW;
        private System.Windows.Forms.Button button_Write;
        private System.Windows.Forms.Button button_Read;
        private System.Windows.Forms.NumericUpDown numeric_Bytes;
        private System.Windows.Forms.Label label_Bytes;
        private System.Windows.Forms.NumericUpDown numeric_Addr;
        private System.Windows.Forms.Label label_Addr;
        private System.Windows.Forms.Timer Timer_Read;
        private System.Windows.Forms.Timer Timer_Write;
        private System.Windows.Forms.TabPage tabPage_LEGIC;
        private System.Windows.Forms.Button button_LEGICReadData;
        private System.Windows.Forms.Label label_LEGICData;
        private RadioButton radioButton_HF;
        private RadioButton radioButton_UHF;
        private Button button_LEGICCancel;
        private Panel panel_RW;
        private Button button_RWCancel;

        /// <summary>
        /// Reports whatever result code the most recent reader call left in `ergeb`.
        /// </summary>
        public string ErrorText // error text string coded here so we can display it in all the forms
        {
			get { return String.Format("ERROR: Operation Result was: {0}.", ergeb); }
		}
		
        /// <summary>
        /// Kept parallel to `listBox_UID.Items` and `counters`: entry k of each refers to the same
        /// tag, so every removal or move must be applied to all three.
        /// </summary>
        private List<string> uidlist = new List<string>(2);
        /// <summary>
        /// Repeat counts per UID, indexed like `uidlist`; the array is replaced by a larger copy in
        /// `Timer_Scan_Tick` when it fills.
        /// </summary>
        private int[] counters = new int[2];

        public Form_Main()
        {
            InitializeComponent();
            // additional color initializations done here
            this.button_Cancel.BackColor = System.Drawing.Color.Red;
            this.listBox_UID.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabPage_Identify.BackColor = System.Drawing.Color.Gray;
            // sizing of controls, if required
            this.tabControl_Main.Left = 10;
            this.tabControl_Main.Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - 20;
            // Leaves room for the menu, status bar and progress bar; with a 320-pixel working
            // area, a 22-pixel status bar and an 8-pixel progress bar, the height is 320 - 88 - 8
            // = 224.
            this.tabControl_Main.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - (this.StatusBar_Main.Height * 4) - this.progressBar.Height;
            this.tabControl_Main.Top = 40;

            this.progressBar.Left = 0;
            // Places the progress bar directly under the tab control, so it depends on the height
            // computed above.
            this.progressBar.Top = this.tabControl_Main.Top + this.tabControl_Main.Height;
            this.progressBar.Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

            this.listBox_UID.Left = 10;
            this.listBox_UID.Width = this.tabControl_Main.Width - 20;
            this.listBox_UID.Height = this.tabControl_Main.Height - 220;

            this.Reader = new CALTATRA.RFIDReader.RFIDClass();

            // define the max number of tags that can be seen in 1 reader field (in HF mode, typically only 1, but in LF/UHF, more than 1 may be common)
            // this can be 2..*
            for (int i = 0; i < counters.Length; i++) // start with 2 fields, we automatically expand it in identify_timer if we need more
            {
                // These starting values are overwritten with 0 by `button_ReadTag_Click` before
                // every scan.
                this.counters[i] = 1;
            }

            // Must run after `Reader` is created above, because it configures and opens that
            // instance.
            InitSettings_AndReader();  // initialize defaults, and reader if it is connected...
        }

        private void InitSettings_AndReader()  // this function also initializes the RFID reader
        {
            // set default values
            this.StatusBar_Main.Text = "Loading...";
            // Forces the "Loading..." text to paint before the port is opened, since opening runs
            // on the UI thread.
            this.Refresh();

            // these settings work for both the bluetooth and the wireless sled units
            Reader.PortName = "COM1:";
            Reader.PortType = 0;         // PXA serial port (this is hardwired to COM1: for ITG500)
            Reader.InterfaceType = (int)RFIDClass.InterfaceTypes.HF;
            Reader.DriverTimeOut = 500;  // 0.5sec total timeout for changing reader parameters
            Reader.DriverSystemMask = 3; // serial port, WinCE start it up
            // END of required settings values

            // set user defaults, ITG-500 defaults is LEGIC (other readers can be: ISO, UHF, ILT or ITG500 is LEGIC)
            Reader.Driver_SetParameters(RFIDClass.ScanFunctions.LEGIC); // ITG500 default is LEGIC reading mode

            // `Port_Initialized` and `Reader_Connected` are read right after this call, so the
            // port and driver settings above have to be in place before it.
            Reader.Reader_OpenInterface();  // try to initialize the reader, and the port, and it's state

            // When the port fails, the defaults are re-applied and the method returns before
            // `Timer_CheckReader` is enabled, so no polling happens until "Initialize Reader" is
            // chosen from the menu.
            if (Reader.Port_Initialized == 0) // port closed / com error
            {
                // can still set default values, and test them later
                Reader.PortName = "COM1:";
                Reader.PortType = 0;         // PXA serial port (this is hardwired to COM1: for ITG500s)
                Reader.InterfaceType = (int)RFIDClass.InterfaceTypes.HF;
                Reader.DriverTimeOut = 500;  // 0.5s total timeout for changing reader parameters
                Reader.DriverSystemMask = 3; // serial port, WinCE starts it up
                Reader.Driver_SetParameters(RFIDClass.ScanFunctions.LEGIC);
                // settings for ITG-500 devices will use COM1:, and LEGIC mode (ITG-500 includes this on the reader itself)

                this.StatusBar_Main.Text = "Port not valid. Defaults loaded...";
                return;
            }
            else
            {
                // sync form to current values
                numericUpDown_Timeout.Value = Reader.DriverTimeOut;

                // check for reader info
                if (Reader.Reader_Connected == 1)
                {
                    this.StatusBar_Main.Text = String.Format("READER ID {0}, driver ver {1}.{2} initialized.", Reader.Reader_Id, Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
                    BeepFunction.SuccessBeep();
                }
                else
                {
                    this.StatusBar_Main.Text = String.Format("No READER connected, driver ver {0}.{1} initialized.", Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
                }
            }

            // Polling starts only on a successful open, because the failed branch returns before
            // reaching this line.
            Timer_CheckReader.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Timers are stopped first so that no tick can call into `Reader` after its interface
            // is closed below.
            Timer_Scan.Enabled = false;
            Timer_CheckReader.Enabled = false;
            Timer_ReadText.Enabled = false;
            Timer_Read.Enabled = false;
            Timer_Write.Enabled = false;

            Reader.Reader_CloseInterface();
            BeepFunction.SuccessBeep();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.StatusBar_Main = new System.Windows.Forms.StatusBar();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem_Program = new System.Windows.Forms.MenuItem();
			this.menuItem_About = new System.Windows.Forms.MenuItem();
			this.menuItem_Quit = new System.Windows.Forms.MenuItem();
			this.menuItem_InitReader = new System.Windows.Forms.MenuItem();
			this.tabControl_Main = new System.Windows.Forms.TabControl();
			this.tabPage_Identify = new System.Windows.Forms.TabPage();
			this.radioButton_UHF = new System.Windows.Forms.RadioButton();
			this.radioButton_HF = new System.Windows.Forms.RadioButton();
			this.checkBox_FilterUID = new System.Windows.Forms.CheckBox();
			this.listBox_UID = new System.Windows.Forms.ListBox();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.button_ReadTag = new System.Windows.Forms.Button();
			this.tabPage_ReadWrite = new System.Windows.Forms.TabPage();
			this.button_RWCancel = new System.Windows.Forms.Button();
			this.Edit_RW = new System.Windows.Forms.TextBox();
			this.button_Write = new System.Windows.Forms.Button();
			this.button_Read = new System.Windows.Forms.Button();
			this.numeric_Bytes = new System.Windows.Forms.NumericUpDown();
			this.label_Bytes = new System.Windows.Forms.Label();
			this.numeric_Addr = new System.Windows.Forms.NumericUpDown();
			this.label_Addr = new System.Windows.Forms.Label();
			this.numeric_Block = new System.Windows.Forms.NumericUpDown();
			this.label_Block = new System.Windows.Forms.Label();
			this.tabPage_LEGIC = new System.Windows.Forms.TabPage();
			this.button_LEGICCancel = new System.Windows.Forms.Button();
			this.label_LEGICData = new System.Windows.Forms.Label();
			this.button_LEGICReadData = new System.Windows.Forms.Button();
			this.tabPage_Settings = new System.Windows.Forms.TabPage();
			this.label_Timeout = new System.Windows.Forms.Label();
			this.numericUpDown_Timeout = new System.Windows.Forms.NumericUpDown();
			this.Timer_Scan = new System.Windows.Forms.Timer();
			this.Timer_CheckReader = new System.Windows.Forms.Timer();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.Timer_ReadText = new System.Windows.Forms.Timer();
			this.Timer_WriteText = new System.Windows.Forms.Timer();
			this.Timer_Read = new System.Windows.Forms.Timer();
			this.Timer_Write = new System.Windows.Forms.Timer();
			this.panel_RW = new System.Windows.Forms.Panel();
			this.tabControl_Main.SuspendLayout();
			this.tabPage_Identify.SuspendLayout();
			this.tabPage_ReadWrite.SuspendLayout();
			this.tabPage_LEGIC.SuspendLayout();
			this.tabPage_Settings.SuspendLayout();
			this.SuspendLayout();
			// 
			// StatusBar_Main
			// 
			this.StatusBar_Main.Location = new System.Drawing.Point(0, 298);
			this.StatusBar_Main.Name = "StatusBar_Main";
			this.StatusBar_Main.Size = new System.Drawing.Size(240, 22);
			this.StatusBar_Main.Text = "Reader not initialized...";
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItem_Program);
			this.mainMenu.MenuItems.Add(this.menuItem_InitReader);
			// 
			// menuItem_Program
			// 
			this.menuItem_Program.MenuItems.Add(this.menuItem_About);
			this.menuItem_Program.MenuItems.Add(this.menuItem_Quit);
			this.menuItem_Program.Text = "Program";
			// 
			// menuItem_About
			// 
			this.menuItem_About.Text = "About";
			this.menuItem_About.Click += new System.EventHandler(this.menuItem_About_Click);
			// 
			// menuItem_Quit
			// 
			this.menuItem_Quit.Text = "Quit";
			this.menuItem_Quit.Click += new System.EventHandler(this.menuItem_Quit_Click);
			// 
			// menuItem_InitReader
			// 
			this.menuItem_InitReader.Text = "Initialize Reader";
			this.menuItem_InitReader.Click += new System.EventHandler(this.menuItem_InitReader_Click);
			// 
			// tabControl_Main
			// 
			this.tabControl_Main.Controls.Add(this.tabPage_Identify);
			this.tabControl_Main.Controls.Add(this.tabPage_ReadWrite);
			this.tabControl_Main.Controls.Add(this.tabPage_LEGIC);
			this.tabControl_Main.Controls.Add(this.tabPage_Settings);
			this.tabControl_Main.Location = new System.Drawing.Point(0, 0);
			this.tabControl_Main.Name = "tabControl_Main";
			this.tabControl_Main.SelectedIndex = 0;
			this.tabControl_Main.Size = new System.Drawing.Size(240, 273);
			this.tabControl_Main.TabIndex = 2;
			this.tabControl_Main.SelectedIndexChanged += new System.EventHandler(this.tabControl_Main_SelectedIndexChanged);
			// 
			// tabPage_Identify
			// 
			this.tabPage_Identify.Controls.Add(this.radioButton_UHF);
			this.tabPage_Identify.Controls.Add(this.radioButton_HF);
			this.tabPage_Identify.Controls.Add(this.checkBox_FilterUID);
			this.tabPage_Identify.Controls.Add(this.listBox_UID);
			this.tabPage_Identify.Controls.Add(this.button_Cancel);
			this.tabPage_Identify.Controls.Add(this.button_ReadTag);
			this.tabPage_Identify.Location = new System.Drawing.Point(0, 0);
			this.tabPage_Identify.Name = "tabPage_Identify";
			this.tabPage_Identify.Size = new System.Drawing.Size(240, 250);
			this.tabPage_Identify.Text = "Scan";
			// 
			// radioButton_UHF
			// 
			this.radioButton_UHF.Location = new System.Drawing.Point(103, 49);
			this.radioButton_UHF.Name = "radioButton_UHF";
			this.radioButton_UHF.Size = new System.Drawing.Size(65, 20);
			this.radioButton_UHF.TabIndex = 5;
			this.radioButton_UHF.TabStop = false;
			this.radioButton_UHF.Text = "UHF";
			this.radioButton_UHF.CheckedChanged += new System.EventHandler(this.radioButton_UHF_CheckedChanged);
			// 
			// radioButton_HF
			// 
			this.radioButton_HF.Checked = true;
			this.radioButton_HF.Location = new System.Drawing.Point(10, 49);
			this.radioButton_HF.Name = "radioButton_HF";
			this.radioButton_HF.Size = new System.Drawing.Size(65, 20);
			this.radioButton_HF.TabIndex = 4;
			this.radioButton_HF.Text = "HF";
			this.radioButton_HF.CheckedChanged += new System.EventHandler(this.radioButton_HF_CheckedChanged);
			// 
			// checkBox_FilterUID
			// 
			this.checkBox_FilterUID.Location = new System.Drawing.Point(7, 71);
			this.checkBox_FilterUID.Name = "checkBox_FilterUID";
			this.checkBox_FilterUID.Size = new System.Drawing.Size(158, 19);
			this.checkBox_FilterUID.TabIndex = 0;
			this.checkBox_FilterUID.Text = "Filter duplicate UID\'s";
			// 
			// listBox_UID
			// 
			this.listBox_UID.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.listBox_UID.Location = new System.Drawing.Point(0, 108);
			this.listBox_UID.Name = "listBox_UID";
			this.listBox_UID.Size = new System.Drawing.Size(240, 142);
			this.listBox_UID.TabIndex = 1;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.button_Cancel.Location = new System.Drawing.Point(144, 8);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(56, 32);
			this.button_Cancel.TabIndex = 2;
			this.button_Cancel.Text = "Cancel";
			this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
			// 
			// button_ReadTag
			// 
			this.button_ReadTag.Location = new System.Drawing.Point(8, 8);
			this.button_ReadTag.Name = "button_ReadTag";
			this.button_ReadTag.Size = new System.Drawing.Size(128, 32);
			this.button_ReadTag.TabIndex = 3;
			this.button_ReadTag.Text = "Start scan";
			this.button_ReadTag.Click += new System.EventHandler(this.button_ReadTag_Click);
			// 
			// tabPage_ReadWrite
			// 
			this.tabPage_ReadWrite.Controls.Add(this.button_RWCancel);
			this.tabPage_ReadWrite.Controls.Add(this.Edit_RW);
			this.tabPage_ReadWrite.Controls.Add(this.button_Write);
			this.tabPage_ReadWrite.Controls.Add(this.button_Read);
			this.tabPage_ReadWrite.Controls.Add(this.numeric_Bytes);
			this.tabPage_ReadWrite.Controls.Add(this.label_Bytes);
			this.tabPage_ReadWrite.Controls.Add(this.numeric_Addr);
			this.tabPage_ReadWrite.Controls.Add(this.label_Addr);
			this.tabPage_ReadWrite.Controls.Add(this.numeric_Block);
			this.tabPage_ReadWrite.Controls.Add(this.label_Block);
			this.tabPage_ReadWrite.Location = new System.Drawing.Point(0, 0);
			this.tabPage_ReadWrite.Name = "tabPage_ReadWrite";
			this.tabPage_ReadWrite.Size = new System.Drawing.Size(232, 247);
			this.tabPage_ReadWrite.Text = "Read/Write";
			// 
			// button_RWCancel
			// 
			this.button_RWCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.button_RWCancel.Location = new System.Drawing.Point(155, 33);
			this.button_RWCancel.Name = "button_RWCancel";
			this.button_RWCancel.Size = new System.Drawing.Size(84, 18);
			this.button_RWCancel.TabIndex = 14;
			this.button_RWCancel.Text = "Cancel";
			this.button_RWCancel.Click += new System.EventHandler(this.button_RWCancel_Click);
			// 
			// Edit_RW
			// 
			this.Edit_RW.AcceptsReturn = true;
			this.Edit_RW.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold);
			this.Edit_RW.Location = new System.Drawing.Point(7, 87);
			this.Edit_RW.MaxLength = 256;
			this.Edit_RW.Multiline = true;
			this.Edit_RW.Name = "Edit_RW";
			this.Edit_RW.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.Edit_RW.Size = new System.Drawing.Size(232, 90);
			this.Edit_RW.TabIndex = 11;
			// 
			// button_Write
			// 
			this.button_Write.Location = new System.Drawing.Point(138, 57);
			this.button_Write.Name = "button_Write";
			this.button_Write.Size = new System.Drawing.Size(101, 24);
			this.button_Write.TabIndex = 9;
			this.button_Write.Text = "Write";
			this.button_Write.Click += new System.EventHandler(this.button_Write_Click);
			// 
			// button_Read
			// 
			this.button_Read.Location = new System.Drawing.Point(7, 57);
			this.button_Read.Name = "button_Read";
			this.button_Read.Size = new System.Drawing.Size(96, 24);
			this.button_Read.TabIndex = 10;
			this.button_Read.Text = "Read";
			this.button_Read.Click += new System.EventHandler(this.button_Read_Click);
			// 
			// numeric_Bytes
			// 
			this.numeric_Bytes.Increment = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numeric_Bytes.Location = new System.Drawing.Point(91, 29);
			this.numeric_Bytes.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.numeric_Bytes.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numeric_Bytes.Name = "numeric_Bytes";
			this.numeric_Bytes.Size = new System.Drawing.Size(58, 22);
			this.numeric_Bytes.TabIndex = 8;
			this.numeric_Bytes.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// label_Bytes
			// 
			this.label_Bytes.Location = new System.Drawing.Point(7, 32);
			this.label_Bytes.Name = "label_Bytes";
			this.label_Bytes.Size = new System.Drawing.Size(96, 16);
			this.label_Bytes.Text = "Num of Bytes: ";
			// 
			// numeric_Addr
			// 
			this.numeric_Addr.Increment = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numeric_Addr.Location = new System.Drawing.Point(173, 7);
			this.numeric_Addr.Maximum = new decimal(new int[] {
            66000,
            0,
            0,
            0});
			this.numeric_Addr.Name = "numeric_Addr";
			this.numeric_Addr.Size = new System.Drawing.Size(66, 22);
			this.numeric_Addr.TabIndex = 5;
			// 
			// label_Addr
			// 
			this.label_Addr.Location = new System.Drawing.Point(121, 10);
			this.label_Addr.Name = "label_Addr";
			this.label_Addr.Size = new System.Drawing.Size(54, 16);
			this.label_Addr.Text = "Address: ";
			// 
			// numeric_Block
			// 
			this.numeric_Block.Location = new System.Drawing.Point(74, 7);
			this.numeric_Block.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
			this.numeric_Block.Name = "numeric_Block";
			this.numeric_Block.Size = new System.Drawing.Size(41, 22);
			this.numeric_Block.TabIndex = 2;
			this.numeric_Block.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
			// 
			// label_Block
			// 
			this.label_Block.Location = new System.Drawing.Point(7, 10);
			this.label_Block.Name = "label_Block";
			this.label_Block.Size = new System.Drawing.Size(78, 16);
			this.label_Block.Text = "Mem Block: ";
			// 
			// tabPage_LEGIC
			// 
			this.tabPage_LEGIC.Controls.Add(this.button_LEGICCancel);
			this.tabPage_LEGIC.Controls.Add(this.label_LEGICData);
			this.tabPage_LEGIC.Controls.Add(this.button_LEGICReadData);
			this.tabPage_LEGIC.Location = new System.Drawing.Point(0, 0);
			this.tabPage_LEGIC.Name = "tabPage_LEGIC";
			this.tabPage_LEGIC.Size = new System.Drawing.Size(232, 247);
			this.tabPage_LEGIC.Text = "LEGIC";
			// 
			// button_LEGICCancel
			// 
			this.button_LEGICCancel.BackColor = System.Drawing.Color.Red;
			this.button_LEGICCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.button_LEGICCancel.Location = new System.Drawing.Point(152, 76);
			this.button_LEGICCancel.Name = "button_LEGICCancel";
			this.button_LEGICCancel.Size = new System.Drawing.Size(81, 32);
			this.button_LEGICCancel.TabIndex = 3;
			this.button_LEGICCancel.Text = "Cancel";
			this.button_LEGICCancel.Click += new System.EventHandler(this.button_LEGICCancel_Click);
			// 
			// label_LEGICData
			// 
			this.label_LEGICData.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label_LEGICData.Location = new System.Drawing.Point(45, 154);
			this.label_LEGICData.Name = "label_LEGICData";
			this.label_LEGICData.Size = new System.Drawing.Size(159, 56);
			this.label_LEGICData.Text = "empty ...";
			this.label_LEGICData.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// button_LEGICReadData
			// 
			this.button_LEGICReadData.Location = new System.Drawing.Point(7, 23);
			this.button_LEGICReadData.Name = "button_LEGICReadData";
			this.button_LEGICReadData.Size = new System.Drawing.Size(226, 47);
			this.button_LEGICReadData.TabIndex = 0;
			this.button_LEGICReadData.Text = "Read LEGIC Personal ID";
			this.button_LEGICReadData.Click += new System.EventHandler(this.button_LEGICReadData_Click);
			// 
			// tabPage_Settings
			// 
			this.tabPage_Settings.Controls.Add(this.label_Timeout);
			this.tabPage_Settings.Controls.Add(this.numericUpDown_Timeout);
			this.tabPage_Settings.Location = new System.Drawing.Point(0, 0);
			this.tabPage_Settings.Name = "tabPage_Settings";
			this.tabPage_Settings.Size = new System.Drawing.Size(232, 247);
			this.tabPage_Settings.Text = "Settings";
			// 
			// label_Timeout
			// 
			this.label_Timeout.Location = new System.Drawing.Point(10, 143);
			this.label_Timeout.Name = "label_Timeout";
			this.label_Timeout.Size = new System.Drawing.Size(108, 19);
			this.label_Timeout.Text = "RF-Timeout (ms):";
			// 
			// numericUpDown_Timeout
			// 
			this.numericUpDown_Timeout.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDown_Timeout.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.numericUpDown_Timeout.Location = new System.Drawing.Point(123, 140);
			this.numericUpDown_Timeout.Maximum = new decimal(new int[] {
            4999,
            0,
            0,
            0});
			this.numericUpDown_Timeout.Name = "numericUpDown_Timeout";
			this.numericUpDown_Timeout.Size = new System.Drawing.Size(90, 22);
			this.numericUpDown_Timeout.TabIndex = 1;
			this.numericUpDown_Timeout.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.numericUpDown_Timeout.ValueChanged += new System.EventHandler(this.numericUpDown_Timeout_ValueChanged);
			// 
			// Timer_Scan
			// 
			this.Timer_Scan.Tick += new System.EventHandler(this.Timer_Scan_Tick);
			// 
			// Timer_CheckReader
			// 
			this.Timer_CheckReader.Interval = 5000;
			this.Timer_CheckReader.Tick += new System.EventHandler(this.Timer_CheckReader_Tick);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(0, 419);
			this.progressBar.Maximum = 10;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(232, 8);
			// 
			// Timer_Read
			// 
			this.Timer_Read.Tick += new System.EventHandler(this.timer_Read_Tick);
			// 
			// Timer_Write
			// 
			this.Timer_Write.Tick += new System.EventHandler(this.timer_Write_Tick);
			// 
			// panel_RW
			// 
			this.panel_RW.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel_RW.Location = new System.Drawing.Point(0, 288);
			this.panel_RW.Name = "panel_RW";
			this.panel_RW.Size = new System.Drawing.Size(240, 10);
			// 
			// Form_Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.panel_RW);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.StatusBar_Main);
			this.Controls.Add(this.tabControl_Main);
			this.Location = new System.Drawing.Point(0, 0);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "Form_Main";
			this.Text = "C# sample code iID(R) driver";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.Form_Main_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Main_Closing);
			this.tabControl_Main.ResumeLayout(false);
			this.tabPage_Identify.ResumeLayout(false);
			this.tabPage_ReadWrite.ResumeLayout(false);
			this.tabPage_LEGIC.ResumeLayout(false);
			this.tabPage_Settings.ResumeLayout(false);
			this.ResumeLayout(false);
		}

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs the message loop until the form closes; the `Closing` handler calls `Dispose`,
            // which releases the reader.
            Application.Run(new Form_Main());
        }

        /// <summary>
        /// Reopens COM1 on demand from the menu. Polling is stopped during the reopen and turned
        /// back on only if the port opens, so a failed attempt leaves polling off.
        /// </summary>
        private void InitializeInterface(object sender)
        {
            // HANDLE COM PORT ASSIGNMENT OR COM PORT ERROR HERE if possible
            // FIRST: stop the polling operation
            Timer_CheckReader.Enabled = false;

            // if already open, close com port
            Reader.Reader_CloseInterface();

            // Set before the open attempt so the message stays visible if the early return below
            // is taken.
            StatusBar_Main.Text = "Port NOT initialized!";

            // function will open the com port
            Reader.PortName = "COM1:";
            Reader.Reader_OpenInterface();

            // Returning here keeps `Timer_CheckReader` disabled, so a later menu click is the only
            // way to retry.
            if (Reader.Port_Initialized == 0)
            {
                // failed to init port
                return;
            }
            // port init succeeded
            // NOW, check to see if a reader is there, and if so, what version (optional)
            if (Reader.Reader_Connected == 1)
            {
                this.StatusBar_Main.Text = String.Format("READER ID {0}, driver ver {1}.{2} initialized.", Reader.Reader_Id, Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
                BeepFunction.SuccessBeep();
            }
            else
            {
                this.StatusBar_Main.Text = String.Format("No READER connected, driver ver {0}.{1} initialized.", Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
            }

            Timer_CheckReader.Enabled = true;
        }

        private void Form_Main_Load(object sender, System.EventArgs e)
        {
        }


        /// <summary>
        /// Stops the scan loop; the panel color is reset here and again by the tick that sees the
        /// flag.
        /// </summary>
        private void button_Cancel_Click(object sender, System.EventArgs e)
        {
            this.panel_RW.BackColor = tabPage_Identify.BackColor;
            cancelread = true;
        }

        /// <summary>
        /// Runs every 5000 ms. `Reader_GetState` refreshes `Port_Initialized` and
        /// `Reader_Connected`, and the branches below only report them, except when the port is
        /// invalid, in which case the port is closed and reopened once per tick.
        /// </summary>
        private void Timer_CheckReader_Tick(object sender, System.EventArgs e)
        {
            // please do not change this! The idea is you can unplug your ITG500, and
            // replug it into the sled, or vice versa, and have the reader and port work!!
            // other user-based readers do NOT have this problem

            // check every 5 seconds to see if the reader is still connected and
            // if you have plugged it back into the Sled BML
            Reader.Reader_GetState();
            if (Reader.Port_Initialized == 1)
            {
                // reader is connected to port
                if (Reader.Reader_Connected == 1)
                {
                    // reader is physically connected
                    StatusBar_Main.Text = String.Format("Reader ID {0}, driver ver {1}.{2} present.", Reader.Reader_Id, Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
                    StatusBar_Main.Refresh();
                    // Returns early because this branch already repainted the status bar; the
                    // other branches share the final `Refresh`.
                    return;
                }
                else
                {
                    StatusBar_Main.Text = String.Format("No Reader connected, driver ver {0}.{1} ready.", Reader.Version_Main_Driver_Engine, Reader.Version_Sub_Driver_Engine);
                }
            }
            else
            {
                StatusBar_Main.Text = "Port not valid!";
                Reader.Reader_CloseInterface(); // close port 
                // If this reopen fails, the next tick five seconds later tries again.
                Reader.Reader_OpenInterface();  // re-init port
                if (Reader.Port_Initialized == 1)
                {
                    // NOTE: this reinit portion should never get activated. The ITG500 port is directly assigned at init time.
                    StatusBar_Main.Text = "Port re-initialized!";
                }

            }
            StatusBar_Main.Refresh();
        }

        /// <summary>
        /// Leaving a tab stops any running scan, read or write loop, so a loop never keeps polling
        /// the reader behind a different page.
        /// </summary>
        private void tabControl_Main_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            cancelread = true;
        }

        /// <summary>
        /// Tears down the timers and the reader interface as the window closes.
        /// </summary>
        private void Form_Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Dispose(true);
        }

        /// <summary>
        /// Starts a new scan: the list box, `uidlist`, `counters` and `counterspointer` are reset
        /// together so that their indices stay aligned.
        /// </summary>
        private void button_ReadTag_Click(object sender, System.EventArgs e)
        {
            this.panel_RW.BackColor = tabPage_Identify.BackColor;
            listBox_UID.Items.Clear();
            this.uidlist.Clear();
            this.counterspointer = 0;
            for (int i = 0; i < this.counters.Length; i++)
            {
                this.counters[i] = 0;
            }
            cancelread = false;

            // The timer uses its default interval, so the scan repeats `Reader_Identify` on every
            // tick until cancelled.
            Timer_Scan.Enabled = true;
        }

        /// <summary>
        /// One scan attempt per tick. A green panel means a tag answered and a red panel means none
        /// did. With the filter on, a repeated UID moves to the end of the list with its repeat
        /// count; otherwise every read is appended as a new line.
        /// </summary>
        private void Timer_Scan_Tick(System.Object sender, System.EventArgs e)
        {
            // Cycles the bar through 1..10: at the maximum of 10 it drops to 0 and the increment
            // below makes it 1.
            if (progressBar.Value == progressBar.Maximum)
            {
                progressBar.Value = progressBar.Minimum;
            }
            progressBar.Value += 1;
            this.Refresh();

            // Checked after the progress step, so a cancel takes effect on the next tick after the
            // flag is set.
            if (cancelread)
            {
                progressBar.Value = 0;
                Timer_Scan.Enabled = false;
                this.panel_RW.BackColor = tabPage_Identify.BackColor;
                return;
            }
            // Check to see if a tag is in the field. (The IT-G500 does not need this, but the old ones do...)

            ergeb = Reader.Reader_Identify();
            // Any nonzero result counts as no tag and only turns the panel red; the scan keeps
            // running.
            if (ergeb == 0)
            {
                // Identify was OK :-)
                this.panel_RW.BackColor = System.Drawing.Color.Green;

                // to only allow unique UIDs, compare UID to list items here and only if unique, display AND beep :-)
                if (this.checkBox_FilterUID.Checked)
                {
                    int temp_index;
                    String tempstring;
                    int tempcounter;

                    // Entries in `uidlist` hold the bare UID, while list box lines may carry a
                    // count suffix, so lookups use `uidlist` and not the list box.
                    temp_index = this.uidlist.IndexOf(Reader.UIDText);
                    if (temp_index != -1)
                    {
                        // match UID exists, so update existing counter
                        this.counters[temp_index]++;
                        // A UID read three times in one scan shows as "UID (2) ", because its
                        // counter starts at 0 and counts repeats only.
                        tempstring = Reader.UIDText + " (" + this.counters[temp_index] + ") "; // append counter
                        // The list box line and the `uidlist` entry are both removed at the same
                        // index and appended at the end, which keeps the two lists aligned.
                        listBox_UID.Items.RemoveAt(temp_index);
                        listBox_UID.Items.Add(tempstring);
                        uidlist.RemoveAt(temp_index);
                        uidlist.Add(Reader.UIDText);
                        tempcounter = this.counters[temp_index];
                        // Shifts the counters after the moved entry down by one, closing the gap
                        // so each counter lines up again with the shifted `uidlist`.
                        for (int i = temp_index; i < counters.Length - 1; i++)
                        {
                            counters[i] = counters[i + 1];
                        }
                        counters[counters.Length - 2] = 0;
                        // `counterspointer - 1` is the index of the last entry, where the moved
                        // UID now sits. For example, with `uidlist` [A, B] and A seen again, the
                        // list becomes [B, A], and A's count goes to index 1.
                        counters[counterspointer - 1] = tempcounter;
                        BeepFunction.SuccessBeep();
                        return;
                    }
                }
                // no identified match for this UID, so add new entry
                listBox_UID.Items.Add(Reader.UIDText);
                // This append runs whenever the filter is off or the UID is new, so with the
                // filter off `counterspointer` counts every successful read.
                uidlist.Add(Reader.UIDText);
                counterspointer++;
                // Grows storage once the pointer reaches the array length. With the initial length
                // of 2, the second new entry triggers growth to 102 slots, and the next growth
                // happens at 102.
                if (counterspointer > counters.Length - 1)
                {
                    int[] temp = new int[counters.Length];
                    List<String> temp2 = new List<String>(counters.Length);
                    for (int i = 0; i < counters.Length; i++)
                    {
                        temp[i] = counters[i];
                        temp2.Add(uidlist[i]);
                    }
                    // Both `counters` and `uidlist` are replaced, and the first `temp.Length`
                    // entries are copied back in order, so the indices stay aligned.
                    counters = new int[temp.Length + 100];
                    uidlist = new List<string>(temp.Length + 100);
                    for (int i = 0; i < temp.Length; i++)
                    {
                        counters[i] = temp[i];
                        uidlist.Add(temp2[i]);
                    }
                }

                OLD_UIDText = OLD_UIDText + Reader.UIDText + "\n";
                // Selects the newest line so the list box scrolls to show it.
                this.listBox_UID.SelectedIndex = listBox_UID.Items.Count - 1;

                BeepFunction.SuccessBeep();

            }
            else
            {
                // Red signals that no tag answered on this tick; the next tick retries.
                this.panel_RW.BackColor = System.Drawing.Color.Red;
            }
        }

        private void menuItem_About_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("CALTATRA IT-G500 WEC7 BML sample code (C#/VS.Net2005) V2015-Aug", "Information");
        }

        /// <summary>
        /// Any change on the Settings tab is pushed to the driver immediately; the control limits
        /// it to 10..4999 ms.
        /// </summary>
        private void numericUpDown_Timeout_ValueChanged(object sender, System.EventArgs e)
        {
            Reader.DriverTimeOut = Convert.ToInt32(numericUpDown_Timeout.Value); // read raw value back into driver
            Reader.Driver_SetTimeOut(Reader.DriverTimeOut);  // write value to reader
        }

        private void menuItem_Quit_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }


        private void button_Read_Click(object sender, System.EventArgs e)
        {
            // The limit also keeps the later `Convert.ToByte(numeric_Bytes.Value)` in byte range;
            // the control itself allows up to 500.
            if (numeric_Bytes.Value > 128) // limit to 128 bytes for now, this could be configurable
            {
                System.Windows.Forms.MessageBox.Show("Error: Number of bytes > 128 ", "Information");
            }
            else
            {
                this.panel_RW.BackColor = System.Drawing.Color.Red;
                Edit_RW.Text = "";
                cancelread = false;
                Timer_Read.Enabled = true;
            }
        }

        /// <summary>
        /// Reverses the byte order of a 32-bit value
        /// </summary>
        /// <param name="value">UInt32 to be swapped (I kept it unsigned to make it easier)</param>
        /// <returns></returns>
        static UInt32 SwapEndianness(UInt32 value)
        {
            // Reverses the four bytes of the value, so 0x01020304 becomes 0x04030201.
            byte[] valuearray = BitConverter.GetBytes(value);
            Array.Reverse(valuearray);
            return BitConverter.ToUInt32(valuearray, 0);
        }

        /// <summary>
        /// Waits, tick by tick, for a tag to answer `Reader_Identify` and then reads
        /// `numeric_Bytes` bytes from the chosen block and address. It stops after one successful
        /// or failed read, because both outcomes set `cancelread`.
        /// </summary>
        private void timer_Read_Tick(object sender, System.EventArgs e)
        {
            if (progressBar.Value == progressBar.Maximum)
            {
                progressBar.Value = progressBar.Minimum;
            }
            progressBar.Value += 1;
            this.Refresh();

            if (cancelread)
            {
                progressBar.Value = 0;
                Timer_Read.Enabled = false;
                return;
            }
            // While no tag answers, each tick only paints the panel red and tries again.
            ergeb = Reader.Reader_Identify();
            if (ergeb == 0)
            {
                // made it this far :-)
                this.panel_RW.BackColor = System.Drawing.Color.LightGreen; // green mean data transmitting...
                this.Refresh();
                StatusBar_Main.Text = "Transferring " + numeric_Bytes.Value + " bytes...";
                StatusBar_Main.Refresh();
                {
                    // Block is limited to 0..3 by its control and the byte count to at most 128 by
                    // the click handlers, so both byte conversions stay in range.
                    ergeb = Reader.Reader_ReadData(Convert.ToByte(numeric_Block.Value), Convert.ToInt32(numeric_Addr.Value), Convert.ToByte(numeric_Bytes.Value));
                    if ((ergeb == 0))
                    {

                        BeepFunction.SuccessBeep();

                        {
                            // Ends the loop on the next tick, so a single successful read is shown
                            // and not overwritten by later reads.
                            cancelread = true;
                            i = 0;
                            List<byte> strarray = new List<byte>((int)this.numeric_Bytes.Value);

                            while (i < this.numeric_Bytes.Value)
                            {
                                // The read bytes are taken from `Read_Array` starting at index 1,
                                // so element 0 is not part of the displayed data.
                                strarray.Add(Reader.Read_Array[i+1]);
                                i++;
                            }
                            // Shows the bytes as dash-separated hex pairs, the same format
                            // `button_Write_Click` accepts back.
                            Edit_RW.Text = BitConverter.ToString(strarray.ToArray());
                            // check for LEGIC default format (big endianness on each char)
                            if (strarray.Count == 7)
                            {
                                // first 4 bytes should be 32-bit id, remaining 3 bytes are BCD
                                UInt32 countids = SwapEndianness(BitConverter.ToUInt32(strarray.ToArray(), 0)); // Making 4 bytes out of first Four
                                // trim the first 4 bytes off
                                strarray.RemoveRange(0, 4);
                                // display the top 10 digits of the LEGIC memory all for one user
                                label_LEGICData.Text = String.Format("{0:0000000000} | {1:s}", countids, BitConverter.ToString(strarray.ToArray()));
                                // for some reason the label wants to insert some "-" in the string when it shouldn't
                                // so these just need to be removed so that it displays correctly
                                while (label_LEGICData.Text.IndexOf("-") >= 0)
                                {
                                    // Removes every dash left by `BitConverter.ToString`. For the
                                    // 7 bytes 00 00 00 2A 12 34 56, on a little-endian machine the
                                    // swapped first four bytes give 42, and the label becomes
                                    // "0000000042 | 123456".
                                    label_LEGICData.Text = label_LEGICData.Text.Remove(label_LEGICData.Text.IndexOf("-"), 1);
                                }
                            }
                        }

                        // Resetting the panel to the page color marks the transfer as finished.
                        this.panel_RW.BackColor = tabPage_ReadWrite.BackColor;
                        this.Refresh();
                    }
                    else
                    {
                        // A failed read also ends the loop; the user has to press Read again to
                        // retry.
                        cancelread = true;
                        this.panel_RW.BackColor = System.Drawing.Color.Red;
                        System.Windows.Forms.MessageBox.Show("Error reading", "Information");
                    }
                }
            } else
            {
                this.panel_RW.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Like the read tick: waits for `Reader_Identify`, then writes the bytes prepared in
        /// `Write_Array` by `button_Write_Click`, and stops after one attempt.
        /// </summary>
        private void timer_Write_Tick(object sender, System.EventArgs e)
        {
            if (progressBar.Value == progressBar.Maximum)
            {
                progressBar.Value = progressBar.Minimum;
            }
            progressBar.Value += 1;
            this.Refresh();

            if (cancelread)
            {
                progressBar.Value = 0;
                Timer_Write.Enabled = false;
                return;
            }
            ergeb = Reader.Reader_Identify();
            if (ergeb == 0)
            {
                // made it this far :-)
                this.Refresh();
                StatusBar_Main.Text = "Transferring " + numeric_Bytes.Value + " bytes...";
                StatusBar_Main.Refresh();
                // The length sent is `numeric_Bytes` and not the number of parsed hex tokens, so
                // if it is larger, the extra bytes come from the zeroed tail of `Write_Array`.
                ergeb = Reader.Reader_WriteData(Convert.ToByte(numeric_Block.Value), Convert.ToInt32(numeric_Addr.Value), Convert.ToByte(numeric_Bytes.Value));
                if ((ergeb == 0))
                {
                    BeepFunction.SuccessBeep();
                    // Setting the flag after a successful write stops the loop on the next tick,
                    // so the same data is not written again.
                    cancelread = true;
                    this.panel_RW.BackColor = tabPage_ReadWrite.BackColor;
                }
                else
                {
                    cancelread = true;
                    this.panel_RW.BackColor = System.Drawing.Color.Red;
                    System.Windows.Forms.MessageBox.Show("Error writing ", "Information");
                }
            } else
            {
                this.panel_RW.BackColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Fills `Write_Array` from the text box and only then starts `Timer_Write`, so the tick
        /// always sends fully parsed data.
        /// </summary>
        private void button_Write_Click(object sender, System.EventArgs e)
        {
            if (numeric_Bytes.Value > 128) // limit to 128 bytes for now, this could be configurable
            {
                System.Windows.Forms.MessageBox.Show("Error: Number of bytes > 128 ", "Information");
                BeepFunction.FailBeep();
                return;
            }
            this.panel_RW.BackColor = System.Drawing.Color.Red;
            cancelread = false;
            i = 0;
            // Clears as many slots as the text box's `MaxLength` (256), so bytes from an earlier,
            // longer write cannot be sent again.
            while (i < Edit_RW.MaxLength)
            {
                // empty out write array
                Reader.Write_Array[i] = 0;
                i++;
            }
            i = 0;
            // Accepts hex pairs separated by spaces or dashes, for example "12-AB 0F" becomes
            // 0x12, 0xAB, 0x0F; empty tokens from repeated separators are skipped.
            String[] strarray = Edit_RW.Text.Split(' ', '-');
            // if the entered data can't be parsed, stop here without writing
            foreach(String str in strarray)
            {
                if(str.Trim().Length > 0)
                {
                    try
                    {
                        // Each token is parsed as base 16; a value above FF or a non-hex token
                        // throws and ends the method.
                        Reader.Write_Array[i] = System.Convert.ToByte(str, 16);
                    } catch (Exception)
                    {
                        // A parse failure returns without starting the timer, leaving the panel
                        // red and nothing written.
                        Timer_Write.Enabled = false;
                        return;
                    }
                    i++;
                }
            }
            Timer_Write.Enabled = true;
        }

        /// <summary>
        /// Stops a read or write loop and clears the text box.
        /// </summary>
        private void button_RWCancel_Click(object sender, System.EventArgs e)
        {
            cancelread = true; Edit_RW.Text = ""; this.panel_RW.BackColor = tabPage_ReadWrite.BackColor;
        }

        /// <summary>
        /// Lets the user reopen the port after a failure at startup or while polling.
        /// </summary>
        private void menuItem_InitReader_Click(object sender, System.EventArgs e)
        {
            InitializeInterface(sender);
        }

        /// <summary>
        /// Reuses the Read/Write loop with fixed settings so that `timer_Read_Tick` takes its
        /// 7-byte branch and fills `label_LEGICData`.
        /// </summary>
        private void button_LEGICReadData_Click(object sender, System.EventArgs e)
        {
            Reader.Driver_SetParameters(RFIDClass.ScanFunctions.LEGIC);
            // If UHF was selected, checking HF raises both radio handlers, which agree on the
            // LEGIC scan function.
            radioButton_HF.Checked = true;
            numeric_Block.Value = 0;
            numeric_Addr.Value = 0;
            // Exactly 7 bytes are required, because only a 7-byte read is formatted into the
            // label; the control's increment of 2 does not block this value.
            numeric_Bytes.Value = 7;
            this.panel_RW.BackColor = System.Drawing.Color.Red;
            Edit_RW.Text = "";
            label_LEGICData.Text = "empty ...";
            cancelread = false;
            Timer_Read.Enabled = true;
        }

        /// <summary>
        /// When the user switches options, both radio handlers run, one for the button being
        /// unchecked and one for the button being checked. Both handlers pick the same scan
        /// function, so the result does not depend on which runs first.
        /// </summary>
        private void radioButton_HF_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked == true)
            {
                this.Reader.Driver_SetParameters(RFIDClass.ScanFunctions.LEGIC);
            }
            else
            {
                this.Reader.Driver_SetParameters(RFIDClass.ScanFunctions.UHF);
            }
        }

        /// <summary>
        /// Mirror of the HF handler: checked selects the UHF scan function and unchecked returns to
        /// the LEGIC scan function.
        /// </summary>
        private void radioButton_UHF_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as RadioButton).Checked == true)
            {
                this.Reader.Driver_SetParameters(RFIDClass.ScanFunctions.UHF);
            }
            else
            {
                this.Reader.Driver_SetParameters(RFIDClass.ScanFunctions.LEGIC);
            }
        }

        /// <summary>
        /// Stops the read loop started by the LEGIC button; the label keeps whatever it last
        /// showed.
        /// </summary>
        private void button_LEGICCancel_Click(object sender, EventArgs e)
        {
            cancelread = true;
        }
    }
}
