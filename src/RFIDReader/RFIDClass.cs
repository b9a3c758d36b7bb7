/*
 * Wraps a native RFID reader driver, imported through P/Invoke, in one stateful object whose
 * public fields serve as both the inputs and the outputs of the driver calls. A caller constructs
 * the object, sets PortType and PortName, calls Reader_OpenInterface, then Driver_SetParameters to
 * pick HF or UHF mode, then Reader_Identify, which fills Identifier with a length-prefixed tag
 * UID. The read and write methods strip that length byte and hand the bare UID, an offset, a
 * length and Read_Array or Write_Array to the driver. Driver status bytes use 0 for success, and
 * every read, write, identify and id wrapper returns 0xFF without calling the driver while
 * Port_Initialized is 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CALTATRA.RFIDReader
{
    public class RFIDClass
    {

        /// <summary>
        /// Every DllImport below binds to this library, and the constructor also copies the name
        /// into DriverName.
        /// </summary>
        private const string DLL_NAME = "IIDDRV30_PRO.DLL";

        /// <summary>
        /// Each group is a single bit, so groups can be combined with bitwise OR; DEFAULT sets the
        /// low eight bits, which covers every group except GROUP_MIFAREUL (0x100).
        /// </summary>
        public enum DriverRFIDSystems
        {
            GROUP_ISO15693 = 0x01,
            GROUP_IIDL = 0x02,
            GROUP_IIDD = 0x04,
            GROUP_IIDG = 0x08,
            GROUP_64BITRO = 0x10,
            GROUP_ICODEUID = 0x20,
            GROUP_ICODE1 = 0x40,
            GROUP_LEGICUID = 0x80,
            GROUP_MIFAREUL = 0x100,
            DEFAULT = 0xFF
        };

        public enum InterfaceTypes
        {
            /// <summary>
            /// Driver_SetParameters passes these values straight to c_set_interface_type, and the
            /// tag methods compare InterfaceType with UHF to decide whether a transponder page must
            /// be selected first.
            /// </summary>
            HF = 1356,
            UHF = 868
        };


        public enum ProtocolTypes
        {
            LEGIC = 4098,		// LEGIC RF
            intProtv4 = 0x000004,
        };


        /// <summary>
        /// Selects which interface, protocol and system-mask triple Driver_SetParameters applies.
        /// </summary>
        public enum ScanFunctions
        {
            LEGIC = 0,
            UHF = 1
        };


        public enum SystemMasks
        {
            UHFEPCG2 = 0x00000001,
            HFLEGICPrime = 0x40000040
        };

        // Driver variables

        public uint DriverSystemMask;
        /// <summary>
        /// Seeded from the driver in the constructor and sent back to it at the end of a successful
        /// Driver_SetParameters.
        /// </summary>
        public int DriverTimeOut;
        /// <summary>
        /// Holds 1 after a successful open or state check and 0 after a failed one or a close; most
        /// tag methods refuse to run while it is 0.
        /// </summary>
        public int Port_Initialized;
        /// <summary>
        /// Becomes 1 only when a reader id query returns status 0.
        /// </summary>
        public int Reader_Connected;
        public int Reader_Id;
        /// <summary>
        /// Status byte of the most recent driver call; the constructor starts it at 0xFF so no
        /// success is reported before any call.
        /// </summary>
        public byte Result;
        /// <summary>
        /// Byte 0 holds the UID length and bytes 1..n the UID itself; the 33-byte buffer allows a
        /// length byte plus 32 UID bytes.
        /// </summary>
        public byte[] Identifier;
        private byte[] Dummy_Array;
        /// <summary>
        /// Also receives the raw output of c_identify, so a read after Reader_Identify overwrites
        /// the identify data.
        /// </summary>
        public byte[] Read_Array;
        public byte[] Write_Array;
        public byte ByteParam;
        public int Address;
        public byte[] Password;
        public byte[] NewPassword;
        public byte PasswordEnable;
        public string DriverName;
        /// <summary>
        /// Offset and byte count used only by Reader_ReadBytes and Reader_WriteBytes; the ReadData
        /// and WriteData methods take their own.
        /// </summary>
        public int From;
        public int Length;
        public bool Lock;
        private int i;
        /// <summary>
        /// Passed to c_get_port_state and replaced with its return value, where -1 means the port
        /// is not available.
        /// </summary>
        private int Port_Handle;
        public int Version_Main_Driver_Engine;
        public int Version_Sub_Driver_Engine;
        public int TagType;
        public int TagSystem;
        public int TagMaxLength;
        public int TagxTraParam;
        public byte PortType;
        public string PortName = "COM2:";
        public int InterfaceType;
        public int ProtocolType;


        //Declare of the dll functions the driver offers

        [DllImport(DLL_NAME)]
        private static extern byte c_initialize();

        [DllImport(DLL_NAME)]
        private static extern byte c_terminate();

        [DllImport(DLL_NAME)]
        private static extern byte c_identify(byte[] Data);

        [DllImport(DLL_NAME)]
        private static extern byte c_readbytes(byte[] Identifier, int from, int length, byte[] Data);

        [DllImport(DLL_NAME)]
        private static extern byte c_writebytes(byte[] Identifier, int from, int length, byte[] Data, bool locked);

        [DllImport(DLL_NAME)]
        private static extern int c_get_port_state(int ActualPort);

        [DllImport(DLL_NAME)]
        private static extern byte c_get_driver_version(ref int ver_main, ref int ver_sub);

        [DllImport(DLL_NAME)]
        private static extern byte c_read_reader_id(ref int reader_id, byte[] Data);

        [DllImport(DLL_NAME)]
        private static extern byte c_set_port_type(byte PortType, string PortName);

        [DllImport(DLL_NAME)]
        private static extern byte c_set_protocol_type(int protocol);

        [DllImport(DLL_NAME)]
        private static extern byte c_get_protocol_type();

        [DllImport(DLL_NAME)]
        private static extern byte c_set_transponder_page(int page);

        [DllImport(DLL_NAME)]
        private static extern byte c_set_system_mask(uint newmask);

        [DllImport(DLL_NAME)]
        private static extern uint c_get_system_mask();

        [DllImport(DLL_NAME)]
        private static extern byte c_set_timeout(int newtimeout);

        [DllImport(DLL_NAME)]
        private static extern int c_get_timeout();

        [DllImport(DLL_NAME)]
        private static extern byte c_set_interface_type(int frequency);

        [DllImport(DLL_NAME)]
        private static extern byte c_get_temperature(ref float TELID_Temperature, byte[] Data);

        [DllImport(DLL_NAME)]
        private static extern byte c_get_transponder_parameters(ref int tagtype, ref int pmaxlength, ref int tagsystem, ref int pxtraparam, byte[] Data);

        [DllImport(DLL_NAME)]
        private static extern int c_get_handle();

        // string now as complete UID in text form
        private static string complete; 
        private static string zwischen; 


        #region Functions

        /// <summary>
        /// Formats the UID as two-digit uppercase hex bytes separated by spaces, for example
        /// Identifier {3, 0x0A, 0xFF, 0x01} gives "0A FF 01"; a length byte of 0 gives an empty
        /// string.
        /// </summary>
        public string UIDText
        {
            get
            {
                complete = "";
                for (int count = 1; count <= Identifier[0]; count++)
                {
                    zwischen = Identifier[count].ToString("X");
                    if (zwischen.Length < 2)
                    {
                        zwischen = "0" + zwischen;
                    }
                    complete += zwischen;
                    if (count < Identifier[0])
                    {
                        complete += " ";
                    }
                }
                return complete;
            }
        }


        /// <summary>
        /// Driver function to get the state of the rfid driver
        /// </summary>
        public void Reader_GetState()
        {
            byte[] Dummy_Array = new byte[9];
            // A return of -1 marks the port uninitialised and leaves Reader_Connected as it was;
            // any other value is kept as the new handle.
            Port_Handle = c_get_port_state(Port_Handle);
            if (Port_Handle == -1)
            {
                Port_Initialized = 0;
            }
            else
            {
                Port_Initialized = 1;
                Reader_Connected = 0;
                // The reader id query works as a connectivity probe: only a zero status counts as
                // a connected reader.
                Result = c_read_reader_id(ref Reader_Id, Dummy_Array);
                if (Result == 0)
                {
                    Reader_Connected = 1;
                }
            }
        }

        /// <summary>
        /// Driver function to open the rfid driver
        /// </summary>
        public void Reader_OpenInterface()
        {
            byte[] Local_Array = new byte[9];

            // The port type and name must reach the driver before c_initialize; the version and
            // port-type statuses are overwritten, so only the initialize status decides success.
            Result = c_get_driver_version(ref Version_Main_Driver_Engine, ref Version_Sub_Driver_Engine);
            Result = c_set_port_type(PortType, PortName);
            Result = c_initialize();
            if (Result != 0)
            {
                Port_Initialized = 0;
            }
            else
            {
                Port_Initialized = 1;
                // The 750 ms pause sits between a successful initialize and the first handle and
                // reader id queries.
                Thread.Sleep(750);
                Port_Handle = c_get_handle();
                Reader_Connected = 0;
                Result = c_read_reader_id(ref Reader_Id, Local_Array);
                if (Result == 0)
                {
                    Reader_Connected = 1;
                }

            }
        }

        /// <summary>
        /// Driver function to close the rfid driver
        /// </summary>
        public void Reader_CloseInterface()
        {
            Result = c_terminate();
            Port_Initialized = 0;
        }


        /// <summary>
        /// Driver function to set the driver timeout
        /// </summary>
        public Int32 Driver_SetTimeOut(Int32 _to)
        {
            return c_set_timeout(_to);
        }

        /// <summary>
        /// Driver function to set the type of the driver mode
        /// </summary>
        public Int32 Driver_SetParameters(ScanFunctions _sf)
        {
            // There is no default branch, so an unlisted value leaves the previous interface,
            // protocol and mask fields in place and resends them.
            switch (_sf)
            {
                case ScanFunctions.LEGIC:
                    InterfaceType = (Int32)InterfaceTypes.HF;
                    ProtocolType = (Int32)ProtocolTypes.LEGIC;
                    DriverSystemMask = (UInt32)SystemMasks.HFLEGICPrime;
                    break;
                case ScanFunctions.UHF:
                    InterfaceType = (Int32)InterfaceTypes.UHF;
                    ProtocolType = (Int32)ProtocolTypes.intProtv4;
                    DriverSystemMask = (UInt32)SystemMasks.UHFEPCG2;
                    break;
            }
            // Each call overwrites Result, so only the system-mask status reaches the return check
            // below.
            Result = c_set_interface_type(InterfaceType);
            Result = c_set_protocol_type(ProtocolType);
            Result = c_set_system_mask(DriverSystemMask);
            // A nonzero mask status is returned as is; otherwise the timeout call runs and its
            // status is returned.
            return ((Result != 0) ? Result : Driver_SetTimeOut(DriverTimeOut));
        }

        /// <summary>
        /// Driver function to read the reader serial number
        /// </summary>
        public int Reader_ReadId()
        {
            byte[] Dummy_Array = new byte[9];

            if (Port_Initialized == 0)
            {
                return 0xFF;
            }

            Result = c_read_reader_id(ref Reader_Id, Dummy_Array);
            return Result;
        }

        /// <summary>
        /// Driver function to write bytes into the tag
        /// </summary>
        public int Reader_WriteBytes()
        {
            if (Port_Initialized == 0)
            {
                return 0xFF;
            }

            // Strips the length prefix: with Identifier[0] = 4, l_array receives Identifier[1]
            // through Identifier[4].
            byte[] l_array = new byte[Identifier[0]];
            for (int count = 0; count < l_array.Length; count++)
            {
                l_array[count] = Identifier[count + 1];
            }

            // In UHF mode page 3 is selected before the write and its status is overwritten by the
            // write; in HF mode no page is set.
            if (InterfaceType == (int)InterfaceTypes.UHF)
            {
                Result = c_set_transponder_page(3);
            }

            Result = c_writebytes(l_array, From, Length, Write_Array, Lock);
            return Result;
        }

        /// <summary>
        /// Driver function to read bytes from an tag
        /// </summary>
        public int Reader_ReadBytes()
        {
            if (Port_Initialized == 0)
            {
                return 0xFF;
            }

            byte[] l_array = new byte[Identifier[0]];

            if (InterfaceType == (int)InterfaceTypes.UHF)
            {
                Result = c_set_transponder_page(3);
            }

            for (int count = 0; count < l_array.Length; count++)
            {
                l_array[count] = Identifier[count + 1];
            }
            Result = c_readbytes(l_array, From, Length, Read_Array);
            return Result;
        }

        /// <summary>
        /// Driver function to write bytes into a tag
        /// </summary>
        public int Reader_WriteData(byte databank, int addr, byte datalength)
        {
            // The port state is checked before the initialised flag, and either failure returns
            // 0xFF; the databank is applied as a page only in UHF mode, and the write is never
            // locked.
            Port_Handle = c_get_port_state(Port_Handle);
            if (Port_Handle != -1)
            {
                if (Port_Initialized == 0)
                {
                    return 0xFF;
                }

                byte[] l_array = new byte[Identifier[0]];
                for (int count = 0; count < l_array.Length; count++)
                {
                    l_array[count] = Identifier[count + 1];
                }

                if (InterfaceType == (int)InterfaceTypes.UHF)
                {
                    Result = c_set_transponder_page(databank);
                }
                Result = c_writebytes(l_array, addr, datalength, Write_Array, false);
                return Result;
            }
            return 0xFF;
        }

        /// <summary>
        /// Driver function to read bytes from an tag
        /// </summary>
        public int Reader_ReadData(byte databank, int addr, byte datalength)
        {
            Port_Handle = c_get_port_state(Port_Handle);
            if (Port_Handle != -1)
            {
                if (Port_Initialized == 0)
                {
                    return 0xFF;
                }

                byte[] l_array = new byte[Identifier[0]];
                for (int count = 0; count < l_array.Length; count++)
                {
                    l_array[count] = Identifier[count + 1];
                }

                // Unlike Reader_WriteData, the page is selected here whatever the interface type,
                // and its status is replaced by the read status.
                Result = c_set_transponder_page(databank);
                Result = c_readbytes(l_array, addr, datalength, Read_Array);
                return Result;
            }
            return 0xFF;
        }


        /// <summary>
        /// Driver function to read an tag
        /// </summary>
        public int Reader_Identify()
        {
            if (Port_Initialized == 0)
            {
                return 0xFF;
            }
            // c_identify writes into Read_Array, whose byte 0 is taken as the UID length, matching
            // the Identifier layout.
            Result = c_identify(Read_Array);
            if (Result == 0)
            {
                // Zeroing first clears the tail of a longer earlier UID: if an 8-byte UID is
                // followed by a 4-byte one, bytes 5 to 8 become 0 instead of keeping old data.
                for (i = 0; i < Identifier.Length; i++)
                {
                    Identifier[i] = 0;
                }
            }
            if (Result == 0)
            {
                // Copies the length byte plus Read_Array[0] UID bytes, so a length of 4 copies
                // indices 0 to 4.
                for (i = 0; (i <= Read_Array[0]); i++)
                {
                    Identifier[i] = Read_Array[i];
                }
            }
            if (Result == 0)
            {
                // Tag parameters are fetched only after a successful identify. The driver fills
                // the scratch buffer Dummy_Array, so Write_Array keeps the bytes to be written.
                c_get_transponder_parameters(ref TagType, ref TagMaxLength, ref TagSystem, ref TagxTraParam, Dummy_Array);
            }
            return Result;

        }


        #endregion

        /// <summary>
        /// Sets flags to the not-initialised, not-connected state, defaults to UHF mode and
        /// allocates the shared buffers before any driver session is opened.
        /// </summary>
        public RFIDClass()
        {
            Port_Initialized = 0;
            Reader_Connected = 0;
            Reader_Id = 0;
            Result = 0xFF;

            ByteParam = 0;
            Address = 0;

            i = 0;
            Port_Handle = 0;
            PortType = 0;
            InterfaceType = (int)InterfaceTypes.UHF;
            ProtocolType = (int)ProtocolTypes.intProtv4;

            PasswordEnable = 0;

            DriverName = DLL_NAME;
            // The driver's current mask and timeout are read at construction; Driver_SetParameters
            // later replaces the mask but sends this timeout unless DriverTimeOut is changed.
            DriverSystemMask = c_get_system_mask();
            DriverTimeOut = c_get_timeout();

            // Read_Array and Write_Array are 2303 bytes, so From plus Length for a transfer must
            // fit inside that size.
            Identifier = new byte[33];
            Dummy_Array = new byte[32];
            Read_Array = new byte[2303];
            Write_Array = new byte[2303];

            Version_Main_Driver_Engine = 0;
            Version_Sub_Driver_Engine = 0;
        }
    }
}
