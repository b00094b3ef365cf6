/*
 * Keeps three radio on/off flags for Bluetooth, Wi-Fi and mobile broadband, packs them into one
 * byte, and writes that byte through the native hmapiIOControl library each time a radio changes.
 * It can also couple Wi-Fi to mobile broadband, using two options read from a shared INI file.
 * Main takes a named mutex so a second copy returns at once, and it reads or creates the options.
 * It then initializes the native library, lists the radios by polling the async call, applies the
 * startup rules, and subscribes every radio's StateChanged event. From then on Input_StateChanged
 * updates the shared static flags and calls SetRFsetting. The process runs until a console line is
 * read, and it exits if the system suspends.
 */
using System;
using System.Threading;
using Windows.Devices.Radios;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ini;
using PELSAZO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace CsRfLedCtl
{
    class Program
    {
        /// <summary>
        /// Set only when IOControl.Initialize returns 0; while false, SetRFsetting computes nothing
        /// and writes nothing.
        /// </summary>
        static bool blSDKwork =false;
        /// <summary>
        /// Last known On state of the Bluetooth radio; together with the Wi-Fi and mobile flags it
        /// is the only input SetRFsetting packs into the byte.
        /// </summary>
        static bool blBTstatus = false;
        static bool blWIFIstatus = false;
        static bool blWWAN_state = false;
        static string iniPath = @"C:\Users\Public\CsRfLedCtl.ini";
        /// <summary>
        /// When true, mobile data being on forces Wi-Fi radios off; Input_StateChanged rereads it
        /// from the INI on every event, so edits to the file apply without a restart.
        /// </summary>
        static bool blWWANCLOSEWLAN = false;
        /// <summary>
        /// When true, mobile data going off turns every Wi-Fi radio on, both at startup and on
        /// later events.
        /// </summary>
        static bool blWWANCLOSEANDOPENWLAN = false;
        /// <summary>
        /// Starts false and is set only once the INI has been read, so earlier printlog calls, such
        /// as the "already running" and "create new one" lines, write nothing.
        /// </summary>
        static bool blLog = false;
        /// <summary>
        /// The three kind lists are filled once in Main and never change afterwards; the handlers
        /// only walk them.
        /// </summary>
        static List<Radio> radio_wifi = new List<Radio>();
        static List<Radio> radio_bt = new List<Radio>();
        static List<Radio> radio_wwan = new List<Radio>();
        static List<Radio> radios;
        static IniFile iniFile;
        static void Main(string[] args)
        {
            Console.Title = "CsRfLedCtl";
            bool createdNew;
            // initiallyOwned is true, so the first process holds the named mutex; createdNew comes
            // back false when the name already exists, and that second copy returns at once.
            Mutex m = new Mutex(true, "CsRfLedCtl", out createdNew);
            if (!createdNew)
            {
                printlog("CsRfLedCtl is already running!");
                return;
            }
            // Registered before anything else, so a suspend during the slow startup below also
            // ends the process.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            iniFile = new IniFile(iniPath);
            // With no file, defaults are written and the flags keep their initial false values;
            // otherwise any key that does not parse as a boolean (a missing key reads as an empty
            // string) is rewritten as "False".
            if (!File.Exists(iniPath))
            {
                printlog(iniPath + " is not exist, create new one");
                iniFile.IniWriteValue("CSRFLEDCTL", "WWANCLOSEWLAN", "False");
                iniFile.IniWriteValue("CSRFLEDCTL", "WWANCLOSEANDOPENWLAN", "False");
                iniFile.IniWriteValue("CSRFLEDCTL", "LOG", "False");
            }
            else
            {
                if(!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEWLAN"), out blWWANCLOSEWLAN))
                {
                    iniFile.IniWriteValue("CSRFLEDCTL", "WWANCLOSEWLAN", "False");
                }
                if (!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEANDOPENWLAN"), out blWWANCLOSEANDOPENWLAN))
                {
                    iniFile.IniWriteValue("CSRFLEDCTL", "WWANCLOSEANDOPENWLAN", "False");
                }
                if (!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "LOG"), out blLog))
                {
                    iniFile.IniWriteValue("CSRFLEDCTL", "LOG", "False");
                }
            }

            // This second read loads the final values, including ones just written; a failed
            // TryParse still leaves its flag false, so bad text behaves like "False".
            if (!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEWLAN"), out blWWANCLOSEWLAN))
            {
                printlog("blWWANCLOSEWLAN get value wrong");
            }
            if (!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEANDOPENWLAN"), out blWWANCLOSEANDOPENWLAN))
            {
                printlog("blWWANCLOSEANDOPENWLAN get value wrong");
            }
            if (!Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "LOG"), out blLog))
            {
                printlog("blLog get value wrong");
            }

            // Main treats a return of 0 as success; any other value leaves blSDKwork false.
            if (IOControl.Initialize() == 0)
            {
                blSDKwork = true;
            }
            else
            {
                printlog("SDK init error");
            }
            printlog("log writer test");
            if(radios != null)
                radios.Clear();
            // Main is synchronous, so the operation's Status is polled every 100 ms until it
            // reports Completed before GetResults is called.
            Windows.Foundation.IAsyncOperation<IReadOnlyList<Radio>> loc_radios = Radio.GetRadiosAsync();
            while(loc_radios.Status != Windows.Foundation.AsyncStatus.Completed)
            {
                Thread.Sleep(100);
            }
            radios = new List<Radio>(loc_radios.GetResults());

            // A radio goes into at most one kind list; radios of any other kind are still kept in
            // radios and get the event handler below.
            foreach (Radio radio in radios){
                if (radio.Kind == RadioKind.WiFi)
                    radio_wifi.Add(radio);
                if (radio.Kind == RadioKind.Bluetooth)
                    radio_bt.Add(radio);
                if (radio.Kind == RadioKind.MobileBroadband)
                    radio_wwan.Add(radio);
            }

            // Startup version of the "turn Wi-Fi back on" rule: if mobile data is already off and
            // the option is set, all Wi-Fi radios are asked to turn on. Status flags are read
            // after this, so they may not yet show the result. The mobile data flag is taken here,
            // before the Wi-Fi check below, whatever order the radios come in.
            foreach (Radio radio in radio_wwan) { 
                // With several mobile radios, the flag ends up holding the state of the last one
                // in the list.
                blWWAN_state = radio.State == RadioState.On ? true : false;
                if(radio.State == RadioState.Off && blWWANCLOSEANDOPENWLAN)
                {
                    foreach (Radio WiFi in radio_wifi) { 
                        // The request is not awaited, so Main goes on before the radio has
                        // actually switched.
                        WiFi.SetStateAsync(RadioState.On);
                    }
                }
            }

            // Wi-Fi is checked against blWWAN_state, which the loop above has already set.
            foreach (Radio radio in radios) {
                if (radio.Kind == RadioKind.Bluetooth)
                {
                    blBTstatus = radio.State == RadioState.On ? true : false;
                }

                if (radio.Kind == RadioKind.WiFi)
                {
                    blWIFIstatus = radio.State == RadioState.On ? true : false;
                    // At startup, Wi-Fi that is on while mobile data is on gets turned off after a
                    // 2.5 s pause, and the flag is cleared at once without waiting for the radio.
                    if(blWWANCLOSEWLAN && blWWAN_state)
                    {
                        printlog("WLAN disable by WWANCLOSEWLAN - loop");
                        Thread.Sleep(2500);
                        radio.SetStateAsync(RadioState.Off);
                        blWIFIstatus = false;
                    }
                }
                if (radio.Kind == RadioKind.MobileBroadband)
                {
                    // Reads the same radio again, so this normally matches the value set in the
                    // loop above.
                    blWWAN_state = radio.State == RadioState.On ? true : false;
                }

                // Subscribed after the initial read; a change requested above still raises an
                // event later, which Input_StateChanged handles.
                radio.StateChanged += Input_StateChanged;
            }

            // Writes the first byte from the flags gathered at startup.
            SetRFsetting();

            // Blocks the main thread; radio events keep arriving on other threads until a line is
            // entered, and only then is the native library uninitialized.
            Console.ReadLine();
            IOControl.Uninitialize();
            // Keeps the mutex object reachable until Main ends, so the single-instance name stays
            // held for the program's whole life.
            GC.KeepAlive(m);
        }

        /// <summary>
        /// On Suspend, the process ends at once without calling IOControl.Uninitialize; other power
        /// modes are ignored.
        /// </summary>
        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                if (e.Mode == PowerModes.Suspend) { Environment.Exit(0); }
            }catch{
                throw;
            }
        }

        // Radio events come on other threads than Main; one handler runs at a time, so the
        // flags it reads and writes stay consistent.
        [MethodImpl(MethodImplOptions.Synchronized)]
        static void Input_StateChanged(Radio sender, object args)
        {
            try{
                // Only the two coupling options are reread here; LOG keeps the value it had at
                // startup.
                Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEWLAN"), out blWWANCLOSEWLAN);
                Boolean.TryParse(iniFile.IniReadValue("CSRFLEDCTL", "WWANCLOSEANDOPENWLAN"), out blWWANCLOSEANDOPENWLAN);
                if (sender.Kind == RadioKind.WiFi)
                {
                    blWIFIstatus = sender.State == RadioState.On ? true : false;
                    // The 2.5 s sleep runs inside the synchronized handler, so other radio events
                    // wait behind it.
                    if (blWWANCLOSEWLAN && blWWAN_state && blWIFIstatus)
                    {
                        printlog("WLAN disable by WWANCLOSEWLAN - loop");
                        Thread.Sleep(2500);
                        // Turning Wi-Fi off raises another Wi-Fi event; by then the radio reports
                        // Off, so the check above fails and the handler does not loop.
                        sender.SetStateAsync(RadioState.Off);
                        blWIFIstatus = false;
                    }
                        
                }
                if (sender.Kind == RadioKind.Bluetooth)
                {
                    blBTstatus = sender.State == RadioState.On ? true : false;
                }
                if (sender.Kind == RadioKind.MobileBroadband)
                {
                    blWWAN_state = sender.State == RadioState.On ? true : false;
                    // Mobile data coming on with Wi-Fi on turns off every Wi-Fi radio, with no
                    // delay, unlike the Wi-Fi branch above.
                    if (blWWANCLOSEWLAN && blWWAN_state && blWIFIstatus)
                    {
                        printlog("blWWANCLOSEWLAN turn off wifi");
                        foreach (Radio radio in radio_wifi) { 
                            radio.SetStateAsync(RadioState.Off);
                            blWIFIstatus = false;
                        }
                    }
                    // With both options true, mobile data on makes Wi-Fi go off, and mobile data
                    // off makes Wi-Fi come on again.
                    if (blWWANCLOSEANDOPENWLAN && !blWWAN_state)
                    {
                        printlog("blWWANCLOSEANDOPENWLAN turn on wifi");
                        foreach (Radio radio in radio_wifi) { 
                            radio.SetStateAsync(RadioState.On);
                            blWIFIstatus = true;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            // The byte is rewritten after every event of any kind, including ones that only change
            // the Bluetooth flag.
            SetRFsetting();
        }

        static void SetRFsetting()
        {
            try{
                // Starting from 0 means the clearing branches change nothing, and the result
                // depends only on the three flags: for example, Bluetooth on, Wi-Fi off and mobile
                // on give 0x30 | 0x03 = 0x33, and all three on give 0x3F.
                byte bydata = 0;
                if (blSDKwork)
                {
                    if (blBTstatus) // BT ON
                    {
                        // Each radio owns a pair of bits: Bluetooth 0x30, Wi-Fi 0x0C and mobile
                        // 0x03; the top two bits stay 0.
                        bydata |= 0x30;
                    }
                    else
                    {
                        bydata &= 0xCF;
                    }

                    if (blWIFIstatus) // WIFI ON
                    {
                        bydata |= 0xC;
                    }
                    else
                    {
                        bydata &= 0xF3;
                    }

                    if (blWWAN_state) // WWAN ON
                    {
                        bydata |= 0x3;
                    }
                    else
                    {
                        bydata &= 0xFC;
                    }

                    // The arguments go to the import's dwPageCmd, dwIndex and uData parameters in
                    // that order.
                    IOControl.suio_writeEC(0x2, 0xCD, bydata);
                    // Logs the byte as two hex digits, such as "0xCD=0x33" for the example above.
                    printlog("0xCD=0x" + bydata.ToString("X2"));
                }
            }catch{
                throw;
            }
        }
        // Lines come from Main and from the radio event threads; one writer at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void printlog(string log)
        {
            try{
                // Nothing is opened when logging is off, so calls cost almost nothing at that
                // point.
                if(blLog)
                {
                    // The file is opened and closed for each line, with no sharing; the method is
                    // synchronized, so two threads never hold it at once.
                    FileStream fs = new FileStream(@"C:\Users\Public\CsRfLedCtl_log.txt", FileMode.Append, FileAccess.Write, FileShare.None);
                    StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                    // Each line is stamped with the local time in the current culture's default
                    // format.
                    sw.WriteLine("[" + DateTime.Now.ToString() + "] : " + log);
                    sw.Flush();
                    sw.Close();
                    fs.Close();
            
                }
            }catch{
                throw;
            }
        }
    }
}
namespace Ini
{
    /// <summary>
    /// Reads and writes single keys of one INI file through the Win32 profile-string functions,
    /// using the path given to the constructor.
    /// </summary>
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section,string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section,string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The Win32 call creates the file, section or key as needed, which is how Main creates
            // a missing INI.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than the 16383-character buffer are cut off; a missing key or file
            // returns the empty default, which Boolean.TryParse rejects.
            StringBuilder temp = new StringBuilder(16383);
            GetPrivateProfileString(Section, Key, "", temp, 16383, this.path);
            return temp.ToString();
        }
    }
}
namespace PELSAZO
{
    /// <summary>
    /// Holds cdecl imports from hmapiIOControl.dll; this program calls only Initialize,
    /// Uninitialize and suio_writeEC, and Main treats Initialize's uint result of 0 as success.
    /// </summary>
    public class IOControl
    {
        private const string SDKPATH = ".";
        public enum ECANBusProtocolType : int
        {
            SAE_J1939_CAN_29bitID_250Kbaud = 250000
        }

        public enum ESerialPortType : int
        {
            /// <summary>
            /// Values count up from 0, so RS422 through RS485_T are 1 to 4 when passed to the
            /// native side.
            /// </summary>
            RS232 = 0,
            RS422,
            RS485,
            RS422_T,
            RS485_T
        }

        public enum EVoltageType: int
        {
            /// <summary>
            /// Voltage_0V is 0, Voltage_5V is 1 and Voltage_12V is 2, as plain int values on the
            /// native side.
            /// </summary>
            Voltage_0V = 0,
            Voltage_5V,
            Voltage_12V
        }


        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_Initialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Initialize();

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_Uninitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Uninitialize();

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_ReadDigitalOutput", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadDigitalOutput(ref ulong ulongData);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_WriteDigitalOutput", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint WriteDigitalOutput(ulong ulongData);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_ReadDigitalInput", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadDigitalInput(ref ulong ulongData);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SetCOM1Voltage", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetCOM1Voltage(EVoltageType enumType);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_GetCOM1Voltage", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCOM1Voltage(ref EVoltageType enumType);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SetCOM2SerialPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetCOM2SerialPort(ESerialPortType enumType);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_GetCOM2SerialPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCOM2SerialPort(ref ESerialPortType enumType);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_ResetEmergencyButton", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ResetEmergencyButton();

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_InitializeCANBusIO", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint InitializeCANBusIO(ECANBusProtocolType enumType);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_UninitializeCANBusIO", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint UninitializeCANBusIO();

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SendJ1939PGNCommand", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SendJ1939PGNCommand(int intCanID, string stringCommand,
                                                [MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)]ref byte[] bytearrBuffer, uint uintBufferSize, ref uint uintWrittenSize);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SendCommandToInterpreter", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SendCommandToInterpreter(int intCanID, string stringCommand,
                                                [MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)]ref byte[] bytearrBuffer, uint uintBufferSize, ref uint uintWrittenSize);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SendCANBusIOCommand", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SendCANBusIOCommand(string stringCommand, 
                                                [MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)]ref byte[] bytearrBuffer, uint uintBufferSize,ref uint uintWrittenSize);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_ReadFlash", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ReadFlash(int address, ref uint dwValue);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_WriteFlash", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint WriteFlash(int address, uint dwValue);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SASCommand", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SASCommand();

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SetCANTerminator", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetCANTerminator(int iPort, bool blStatus);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_GetCANTerminator", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCANTerminator(int iPort, ref bool blStatus);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_SetCOMTerminator", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetCOMTerminator(int iPort, bool blStatus);

        [DllImport("hmapiIOControl.dll", EntryPoint = "IOCtrl_GetCOMTerminator", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetCOMTerminator(int iPort, ref bool blStatus);

        [DllImport("hmapiIOControl.dll", EntryPoint = "suio_readEC", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint suio_readEC(UInt32 dwPageCmd, UInt32 dwIndex, byte uByte);

        [DllImport("hmapiIOControl.dll", EntryPoint = "suio_writeEC", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint suio_writeEC(uint dwPageCmd, uint dwIndex, byte uData);
    }
}
