/*
 * Calls RFIDClass directly, without the form. Open sets the variables through
 * FormMainTests.Driver, names the port, sets the scan mode and opens the interface, in that order.
 * Tests then read state, identify tags and read or write bytes. Dispose closes the interface and
 * clears the variables. These process-wide variables are shared with FormMainTests, so the tests
 * depend on parallel runs being turned off.
 */
using System;
using System.Linq;
using caltatra.DevTools.Sound;
using CALTATRA.RFIDReader;
using Xunit;

namespace ClassTest.Tests
{
    /// <summary>
    /// RFIDClass's public calls as a caller of the library makes them, on the driver stand-in.
    /// </summary>
    public class RFIDClassTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test class for each test, so each test gets its own reader.
        /// </summary>
        private readonly RFIDClass reader = new RFIDClass();

        private void Open(string tags, RFIDClass.ScanFunctions mode)
        {
            FormMainTests.Driver(null, "7", tags);
            // With the port variable unset, COM1: opens. With the variable set to COM2:, the same
            // name fails, as the closed-port test shows.
            reader.PortName = "COM1:";
            reader.Driver_SetParameters(mode);
            reader.Reader_OpenInterface();
        }

        public void Dispose()
        {
            // Also runs when Open was never called, as in the UIDText and beep tests.
            reader.Reader_CloseInterface();
            FormMainTests.Driver(null, null, null);
        }

        [Fact]
        public void PublicCalls_ReadIdStateAndBytesOnPage3()
        {
            Open("E004010012345680", RFIDClass.ScanFunctions.UHF);
            Assert.Equal(0, reader.Reader_ReadId());
            reader.Reader_GetState();
            // The values 1, 1 and 7 mean the port is open, a reader is connected and its id comes
            // from the variable.
            Assert.Equal(new[] { 1, 1, 7 }, new[] { reader.Port_Initialized, reader.Reader_Connected, reader.Reader_Id });
            Assert.Equal(0, reader.Reader_Identify());
            Assert.Equal("E0 04 01 00 12 34 56 80", reader.UIDText);
            // From and Length set the address and byte count for WriteBytes and ReadBytes. Data
            // goes in at Write_Array index 0 but comes back from Read_Array index 1.
            reader.From = 4;
            reader.Length = 3;
            new byte[] { 0x11, 0x22, 0x33 }.CopyTo(reader.Write_Array, 0);
            Assert.Equal(0, reader.Reader_WriteBytes());
            Assert.Equal(0, reader.Reader_ReadBytes());
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, reader.Read_Array.Skip(1).Take(3));
            // Block 3 holds what WriteBytes wrote, while block 0 at the same address reads as
            // zeros.
            Assert.Equal(0, reader.Reader_ReadData(3, 4, 3));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, reader.Read_Array.Skip(1).Take(3));
            Assert.Equal(0, reader.Reader_ReadData(0, 4, 3));
            Assert.Equal(new byte[3], reader.Read_Array.Skip(1).Take(3));
        }

        [Fact]
        public void EveryCall_Answers0xFFWhileThePortIsNotOpen()
        {
            FormMainTests.Driver("COM2:", "7", "E004010012345681");
            reader.PortName = "COM1:";
            reader.Reader_OpenInterface();
            Assert.Equal(0, reader.Port_Initialized);
            // Each byte call answers 0xFF while the port is closed, and GetState afterwards does
            // not open it.
            Assert.Equal(new[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF },
                new[] { reader.Reader_ReadId(), reader.Reader_Identify(), reader.Reader_ReadBytes(), reader.Reader_WriteBytes(),
                    reader.Reader_ReadData(3, 0, 2), reader.Reader_WriteData(3, 0, 2) });
            reader.Reader_GetState();
            Assert.Equal(0, reader.Port_Initialized);
        }

        [Fact]
        public void UIDText_PadsEachByteAndSpacesBetween()
        {
            // The first byte is the length. A length of 3 prints the next three bytes and ignores
            // 0x99, and a length of 0 gives an empty string.
            reader.Identifier = new byte[] { 3, 0x0A, 0xFF, 0x01, 0x99 };
            Assert.Equal("0A FF 01", reader.UIDText);
            reader.Identifier = new byte[] { 0, 0x0A };
            Assert.Equal("", reader.UIDText);
        }

        [Fact]
        public void Identify_CopiesTheUidAndClearsALongerEarlierOne()
        {
            // The first UID is 12 bytes and the second 2. After both are identified, Identifier
            // holds length 2, the two bytes and 30 zeros, with nothing left of the longer UID.
            Open("E00401001234568200112233,0C0D", RFIDClass.ScanFunctions.LEGIC);
            Assert.Equal(0, reader.Reader_Identify());
            Assert.Equal(0, reader.Reader_Identify());
            Assert.Equal(new byte[] { 2, 0x0C, 0x0D }.Concat(new byte[30]), reader.Identifier);
        }

        [Fact]
        public void Beeps_SoundWithoutError()
        {
            // Record.Exception returns null when the lambda throws nothing.
            Assert.Null(Record.Exception(() => { BeepFunction.SuccessBeep(); BeepFunction.FailBeep(); }));
        }
    }
}
