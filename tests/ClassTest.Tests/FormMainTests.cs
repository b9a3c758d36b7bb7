/*
 * Drives Form_Main through its private controls and handlers by reflection, after setting the
 * reader's port, id and tags as process environment variables. Start sets those variables, then
 * creates and shows the form. Get reads a private field by name. Tick calls a private timer
 * handler directly instead of waiting for the timer. Click brings the button's tab to the front
 * before pressing it. Write and Read fill the block, address and byte-count fields, press the
 * button and run the timer handler. Dispose disposes the form and clears the variables, so the
 * next test starts without them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CALTATRA.ClassTest;
using CALTATRA.RFIDReader;
using Xunit;

// The driver stand-in keeps one port and one field for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClassTest.Tests
{
    /// <summary>
    /// The jobs through Form_Main as the program starts it, on the driver stand-in: its settings
    /// are set first, then the form is created, its buttons pressed and its timers' handlers run.
    /// </summary>
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// Assigned by Start and disposed in Dispose. Get, Tick and Click all act on this instance,
        /// so every test has to call Start first.
        /// </summary>
        private Form_Main form;

        /// <summary>
        /// This is internal so RFIDClassTests can reuse it. Passing null removes a variable, which
        /// the tests use for the default port, for no reader and for no tags.
        /// </summary>
        internal static void Driver(string port, string readerId, string tags)
        {
            Environment.SetEnvironmentVariable("IIDDRV_PORT", port);
            Environment.SetEnvironmentVariable("IIDDRV_READER_ID", readerId);
            Environment.SetEnvironmentVariable("IIDDRV_TAGS", tags);
        }

        private Form_Main Start(string port, string readerId, string tags)
        {
            // The variables must be set before the form is created, because the status shown right
            // after Start already reflects them.
            Driver(port, readerId, tags);
            form = new Form_Main();
            form.Show();
            return form;
        }

        private T Get<T>(string name)
        {
            // The field is looked up by its exact name. A misspelled name gives a null FieldInfo
            // and a NullReferenceException, and a wrong T gives an InvalidCastException.
            return (T)typeof(Form_Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void Tick(string handler)
        {
            // The handler runs synchronously with the form as sender. This lets a test decide
            // exactly how many ticks run, whatever the timer's interval and whether or not it is
            // enabled.
            typeof(Form_Main).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>A button is pressed as a user would: its tab is brought to the front first.</summary>
        private void Click(string button)
        {
            // PerformClick does nothing for a button that cannot be selected, such as one on a tab
            // page not in front. Selecting the tab after the click would also change tabs, which
            // stops a running loop.
            Get<TabControl>("tabControl_Main").SelectedTab = (TabPage)Get<Button>(button).Parent;
            Get<Button>(button).PerformClick();
        }

        private string Status { get { return Get<StatusBar>("StatusBar_Main").Text; } }

        private void Write(int block, int address, int bytes, string text)
        {
            // NumericUpDown.Value throws outside the control's Minimum and Maximum, so the read
            // test's address 40000 also checks the address field's range.
            Get<NumericUpDown>("numeric_Block").Value = block;
            Get<NumericUpDown>("numeric_Addr").Value = address;
            Get<NumericUpDown>("numeric_Bytes").Value = bytes;
            Get<TextBox>("Edit_RW").Text = text;
            Click("button_Write");
            // A write may take more than one tick before its timer turns itself off. The loop ends
            // when the timer is disabled or after three ticks, so a write that never finishes
            // cannot hang the test.
            for (int tick = 0; tick < 3 && Get<Timer>("Timer_Write").Enabled; tick++) Tick("timer_Write_Tick");
        }

        private string Read(int block, int address, int bytes)
        {
            Get<NumericUpDown>("numeric_Block").Value = block;
            Get<NumericUpDown>("numeric_Addr").Value = address;
            Get<NumericUpDown>("numeric_Bytes").Value = bytes;
            Click("button_Read");
            // One tick fills Edit_RW with the bytes as hyphen-separated hex, for example 03-04.
            Tick("timer_Read_Tick");
            return Get<TextBox>("Edit_RW").Text;
        }

        public void Dispose()
        {
            // form is still null if Start was not reached.
            if (form != null) form.Dispose();
            // Clears all three variables so a port, reader id or tag list cannot carry over into
            // the next test.
            Driver(null, null, null);
        }

        [Theory]
        [InlineData(null, "7", "READER ID 7, driver ver 1.0 initialized.", true)]
        [InlineData(null, null, "No READER connected, driver ver 1.0 initialized.", true)]
        [InlineData("COM2:", "7", "Port not valid. Defaults loaded...", false)]
        public void Start_ShowsTheReaderStateAndPollsOnlyAnOpenPort(string port, string readerId, string status, bool polling)
        {
            // A null port is the default and opens, so polling starts. COM2: is rejected, defaults
            // are loaded and polling stays off.
            Start(port, readerId, null);
            Assert.Equal(status, Status);
            Assert.Equal(polling, Get<Timer>("Timer_CheckReader").Enabled);
            // Whatever the port, the form starts in HF mode.
            Assert.Equal(RFIDClass.InterfaceTypes.HF, (RFIDClass.InterfaceTypes)Get<RFIDClass>("Reader").InterfaceType);
        }

        [Fact]
        public void InitializeReader_ReopensTheInterface()
        {
            Start(null, null, null);
            // The id changes only after start, so the new status can only come from the reopen
            // done by main menu item 1.
            Environment.SetEnvironmentVariable("IIDDRV_READER_ID", "9");
            Get<MainMenu>("mainMenu").MenuItems[1].PerformClick();
            Assert.Equal("READER ID 9, driver ver 1.0 initialized.", Status);
            Assert.True(Get<Timer>("Timer_CheckReader").Enabled);
        }

        [Fact]
        public void CheckReader_TellsWhatIsOnThePortAndReopensIt()
        {
            Start(null, "7", null);
            // Each tick picks up the current variables again. Changing one between ticks walks
            // through four cases: reader present, no reader, invalid port, and reopening once the
            // port is valid again.
            Tick("Timer_CheckReader_Tick");
            Assert.Equal("Reader ID 7, driver ver 1.0 present.", Status);
            Environment.SetEnvironmentVariable("IIDDRV_READER_ID", null);
            Tick("Timer_CheckReader_Tick");
            Assert.Equal("No Reader connected, driver ver 1.0 ready.", Status);
            Environment.SetEnvironmentVariable("IIDDRV_PORT", "COM2:");
            Tick("Timer_CheckReader_Tick");
            Assert.Equal("Port not valid!", Status);
            Environment.SetEnvironmentVariable("IIDDRV_PORT", null);
            Tick("Timer_CheckReader_Tick");
            Assert.Equal("Port re-initialized!", Status);
        }

        [Fact]
        public void Scan_ListsEveryIdentifiedUid()
        {
            Start(null, "7", "E004010012345678,E0040100AABBCCDD");
            Click("button_ReadTag");
            // Three ticks over two tags bring the first tag back on the third tick. Without the
            // filter, every identified UID gets its own row in the order identified, repeats
            // included.
            for (int tick = 0; tick < 3; tick++) Tick("Timer_Scan_Tick");
            Assert.Equal(new[] { "E0 04 01 00 12 34 56 78", "E0 04 01 00 AA BB CC DD", "E0 04 01 00 12 34 56 78" },
                Get<ListBox>("listBox_UID").Items.Cast<string>());
        }

        [Fact]
        public void Scan_FilterMovesARepeatToTheLastRowWithItsCount()
        {
            // Tags come in the order 0A01, 0B02, 0C03, 0A01, 0B02, 0A01. With the filter, a repeat
            // leaves its row and is added at the end with its count of repeats. After six ticks 0C
            // 03 is first, 0B 02 has (1) and 0A 01 has (2), each followed by a trailing space.
            Start(null, "7", "0A01,0B02,0C03,0A01,0B02,0A01");
            Get<CheckBox>("checkBox_FilterUID").Checked = true;
            Click("button_ReadTag");
            for (int tick = 0; tick < 6; tick++) Tick("Timer_Scan_Tick");
            Assert.Equal(new[] { "0C 03", "0B 02 (1) ", "0A 01 (2) " }, Get<ListBox>("listBox_UID").Items.Cast<string>());
        }

        [Theory]
        [InlineData("button_ReadTag", "button_Cancel", "Timer_Scan", "Timer_Scan_Tick")]
        [InlineData("button_ReadTag", null, "Timer_Scan", "Timer_Scan_Tick")]
        [InlineData("button_Read", "button_RWCancel", "Timer_Read", "timer_Read_Tick")]
        [InlineData("button_LEGICReadData", "button_LEGICCancel", "Timer_Read", "timer_Read_Tick")]
        public void CancelOrTabChange_StopsTheRunningLoop(string start, string cancel, string timer, string handler)
        {
            // A null cancel means the tab change alone must stop the loop. One tick afterwards
            // must find the timer off and nothing in the list or the text box.
            Start(null, "7", "E004010012345679");
            Click(start);
            if (cancel != null) Click(cancel);
            else Get<TabControl>("tabControl_Main").SelectedIndex = 1;
            Tick(handler);
            Assert.False(Get<Timer>(timer).Enabled);
            Assert.Empty(Get<ListBox>("listBox_UID").Items);
            Assert.Equal("", Get<TextBox>("Edit_RW").Text);
        }

        [Fact]
        public void RadioButtons_SwitchTheDriverBetweenLegicAndUhf()
        {
            Start(null, "7", null);
            RFIDClass reader = Get<RFIDClass>("Reader");
            Get<RadioButton>("radioButton_UHF").Checked = true;
            // UHF sets 868, 4 and mask 1, while HF sets 1356, 4098 and mask 0x40000040. The boxed
            // values are compared, so the int and uint types must match as well.
            Assert.Equal(new object[] { 868, 0x000004, 0x00000001u }, new object[] { reader.InterfaceType, reader.ProtocolType, reader.DriverSystemMask });
            Get<RadioButton>("radioButton_HF").Checked = true;
            Assert.Equal(new object[] { 1356, 4098, 0x40000040u }, new object[] { reader.InterfaceType, reader.ProtocolType, reader.DriverSystemMask });
        }

        [Fact]
        public void Read_ShowsTheBytesAtTheAddressAndStops()
        {
            Start(null, "7", "E00401001234567A");
            Write(3, 0, 4, "01 02 03 04");
            // Two bytes from address 2 of block 3 are the third and fourth bytes written, 03-04.
            Assert.Equal("03-04", Read(3, 2, 2));
            // An extra tick checks that the read timer turned itself off after the single read.
            Tick("timer_Read_Tick");
            Assert.False(Get<Timer>("Timer_Read").Enabled);
            Write(3, 40000, 2, "0A 0B");
            Assert.Equal("0A-0B", Read(3, 40000, 2));
        }

        [Theory]
        [InlineData(false, "E00401001234567B")]
        [InlineData(true, "E00401001234567C")]
        public void Write_PutsTheTypedBytesOnTheTag(bool uhf, string tag)
        {
            Start(null, "7", tag);
            Get<RadioButton>("radioButton_UHF").Checked = uhf;
            // Both a space and a hyphen are accepted between hex pairs.
            Write(2, 8, 3, "01 A2-FF");
            Assert.Equal("01-A2-FF", Read(2, 8, 3));
            // In HF the bytes are also read back from block 1, while in UHF block 1 stays zero.
            Assert.Equal(uhf ? "00-00-00" : "01-A2-FF", Read(1, 8, 3));
        }

        [Fact]
        public void Write_OfTextThatIsNotHexWritesNothing()
        {
            Start(null, "7", "E00401001234567D");
            // ZZ is not hex, so the whole write is dropped: even the valid first byte stays zero.
            Write(3, 0, 2, "01 ZZ");
            Assert.Equal("00-00", Read(3, 0, 2));
        }

        [Fact]
        public void LegicRead_ShowsThePersonalIdInHfMode()
        {
            Start(null, "7", "E00401001234567E");
            // Bytes 0 to 3, 00 00 01 02, make 0x00000102 = 258, shown padded to ten digits. Bytes
            // 4 to 6 are shown as the hex digits 123456.
            Write(0, 0, 7, "00 00 01 02 12 34 56");
            Get<RadioButton>("radioButton_UHF").Checked = true;
            Click("button_LEGICReadData");
            Tick("timer_Read_Tick");
            Assert.Equal("0000000258 | 123456", Get<Label>("label_LEGICData").Text);
            // UHF was selected before the LEGIC read, yet the interface ends as HF (1356), so the
            // LEGIC read switches the mode itself.
            Assert.Equal(1356, Get<RFIDClass>("Reader").InterfaceType);
        }

        [Fact]
        public void RfTimeout_GoesToTheDriver()
        {
            Start(null, "7", null);
            Get<NumericUpDown>("numericUpDown_Timeout").Value = 1230;
            // A separate new RFIDClass sees the value, so the timeout belongs to the driver, not
            // to one object. Both the form's field and Driver_SetTimeOut set it.
            Assert.Equal(1230, new RFIDClass().DriverTimeOut);
            Get<RFIDClass>("Reader").Driver_SetTimeOut(1500);
            Assert.Equal(1500, new RFIDClass().DriverTimeOut);
        }

        [Fact]
        public void Quit_ClosesTheWindowAndTheInterface()
        {
            Start(null, "7", null);
            Get<MenuItem>("menuItem_Quit").PerformClick();
            Assert.True(form.IsDisposed);
            // The field can still be read from the disposed form. A value of 0 shows that quitting
            // also closed the interface.
            Assert.Equal(0, Get<RFIDClass>("Reader").Port_Initialized);
        }
    }
}
