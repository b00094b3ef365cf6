/*
 * Reads and switches the Bluetooth, Wi-Fi and mobile broadband radios from the command line and
 * mirrors their states as registry strings. Main turns the arguments into one command. The bt,
 * wifi and indexed wwan commands run now() for a snapshot, apply the change and run now() again.
 * Bluetooth and Wi-Fi go through the Windows Radio API, whose list now() leaves in a static field
 * for setBT and setWIFI. WWAN switching uses the MBN COM interfaces: IDs and ready states are
 * gathered into parallel lists, joined with adapter names and radio states in a mapping table, and
 * switched by software radio requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Windows.Devices.Radios;
using Ini;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DLL;
using System.Management; // for WMI query wwan

namespace csrfctl
    {
    /// <summary>
    /// Console entry point and all radio logic. Radio state is mirrored as string values "1"/"0"
    /// under HKLM\SOFTWARE\EvleRen so another component can read it.
    /// </summary>
    class Program
        {
        /// <summary>
        /// One row per MBN interface, in GetInterfaces order. InterfaceID is the MBN ID, and
        /// ConnectName is set by MapIDtoName from the adapter with the same Id. InterfaceStatus
        /// starts as the ready-state name and is replaced by the radio state when getWWANlist finds
        /// a radio whose Name matches.
        /// </summary>
        private struct structWWANMappingTable
            {
            public string InterfaceID;
            public string InterfaceStatus;
            public string ConnectName;
            }

        /// <summary>
        /// Set by now() from the Radio API and printed at its end. If no radio of that kind is
        /// found, the flag stays false.
        /// </summary>
        static bool blBTstatus = false;
        static bool blWIFIstatus = false;

        public static List<string> WWANList = new List<string> { };
        public static List<string> WWANList_last = new List<string> { };

        /// <summary>
        /// Read only by Main's switch, which passes them to setBT and setWIFI.
        /// </summary>
        static bool blSetBT = false;
        static bool blSetWIFI = false;

        /// <summary>
        /// Parsed from "wwan &lt;n&gt; on|off". iWWANIF is the flag index passed to setWWANsetting,
        /// where 0 names "Cellular" and n names "Cellular n+1". blSetWWAN is the value that method
        /// stores.
        /// </summary>
        static bool blSetWWAN = false;
        public static int iWWANIF = 0;

        /// <summary>
        /// Incremented by now() for each mobile broadband radio and not reset between calls, so a
        /// second now() adds to it. Only whether it is nonzero is tested.
        /// </summary>
        static int iWWAN_count=0;

        /// <summary>
        /// setBT and setWIFI re-issue a radio request every 100 ms, for at most this many tries.
        /// </summary>
        const int iRadioRetryMax = 100;

        /// <summary>
        /// Created when the class is first used. GetAllWWANInterfaces lists interfaces through the
        /// IMbnInterfaceManager view in the next field, while setWWAN, setWWAN1 and setWWAN2 each
        /// create their own manager.
        /// </summary>
        static MbnApi.MbnInterfaceManager mbnInfMgr = new MbnApi.MbnInterfaceManager();
        static MbnApi.IMbnInterfaceManager mbnInfMgrInterface = mbnInfMgr;
        /// <summary>
        /// Parallel to InterfaceIDs: GetAllWWANInterfaces appends an interface's ready-state name
        /// here and its ID there at the same index. Neither list is cleared, so a second call in
        /// one run appends the interfaces again.
        /// </summary>
        static List<string> strInterfaces = new List<string>();

        /// <summary>
        /// Filled by now() and getWWANlist. setBT and setWIFI walk this list, so now() has to run
        /// before them, and Main's switch does that.
        /// </summary>
        static List<Radio> radios;
        /// <summary>
        /// Defaults to the now command, so arguments with no recognised keyword, such as "foo",
        /// still run now().
        /// </summary>
        static eCMD cmd = eCMD._cmd_now;

        /// <summary>
        /// Targets for "wwan set1/set2 on|off". Unlike the bt, wifi and indexed wwan forms, these
        /// also accept "oN" as on.
        /// </summary>
        static bool setwwan1 = false;
        static bool  setwwan2 = false;

        //mapping table between ID, interfaceStatus and ConnectName
        static List<structWWANMappingTable> wwanMappingtable = new List<structWWANMappingTable> { };

        static List<string> InterfaceIDs = new List<string> { };

        /// <summary>
        /// Arguments are scanned left to right, and a later keyword overwrites cmd. The value for a
        /// keyword is read from args[i + 1] or args[i + 2]; "bt" or "wifi" with no value after it is
        /// no keyword. Any text other than the listed spellings of "on" counts as off.
        /// </summary>
        static int Main(string[] args)
            {
            // An empty argument list skips parsing and the switch, and prints the usage.
            if (args.Length >= 1)
                {
                for (int i = 0; i < args.Length; i++)
                    {
                    if (args[i] == "now")
                        {
                        cmd = eCMD._cmd_now;
                        }
                    else if (args[i] == "bt" && i + 1 < args.Length)
                        {
                        // For "bt On", step i = 0 sets this command and makes blSetBT true. Step i
                        // = 1 then sees "On", which matches no keyword, so cmd stays _cmd_setbt.
                        cmd = eCMD._cmd_setbt;
                        if (args[i + 1] == "on" || args[i + 1] == "ON" || args[i + 1] == "On")
                            {
                            blSetBT = true;
                            }
                        else
                            {
                            blSetBT = false;
                            }
                        }
                    else if (args[i] == "wifi" && i + 1 < args.Length)
                        {
                        cmd = eCMD._cmd_setwifi;
                        if (args[i + 1] == "on" || args[i + 1] == "ON" || args[i + 1] == "On")
                            {
                            blSetWIFI = true;
                            }
                        else
                            {
                            blSetWIFI = false;
                            }
                        }
                    else if(args[i].Contains("wwan"))
                        {
                        // A wwan form that matches none of the branches below prints the usage.
                        cmd = eCMD._cmd_other;
                        // The wwan forms test the total argument count, not the position of
                        // "wwan". With "wwan" first, two arguments pick a query and three or more
                        // pick a set. Contains also matches any argument that includes the text
                        // "wwan".
                        if (args.Length == 2)
                            {
                            // For example, "wwan status" or "wwan test" selects the interface
                            // listing, and "wwan getall", "get1" or "get2" selects a registry
                            // update.
                            if (args[i + 1] == "test" || args[i + 1] == "status")
                                {
                                cmd = eCMD._cmd_status;
                                }
                            else if(args[i+1]=="getall")
                                {
                                cmd = eCMD._cmd_wwanget;
                                }
                            else if (args[i + 1] == "get1")
                                {
                                cmd = eCMD._cmd_wwan1get;
                                }
                            else if (args[i + 1] == "get2")
                                {
                                cmd = eCMD._cmd_wwan2get;
                                }
                            }
                        else if (args.Length >= 3)
                            {
                            // For "wwan set1 on", set1 selects row 0 of the mapping table. The
                            // later scan steps see "set1" and "on", which match no keyword.
                            if(args[i+1]=="set1")
                                {
                                if (args[i + 2] == "on" || args[i + 2] == "On" || args[i + 2] == "ON" || args[i + 2] == "oN")
                                    {
                                    setwwan1 = true;
                                    }
                                else
                                    {
                                    setwwan1 = false;
                                    }
                                cmd = eCMD._cmd_wwan1set;
                                }
                            else if(args[i + 1] == "set2")
                                {
                                if (args[i + 2] == "on" || args[i + 2] == "On" || args[i + 2] == "ON" || args[i + 2] == "oN")
                                    {
                                    setwwan2 = true;
                                    }
                                else
                                    {
                                    setwwan2 = false;
                                    }
                                cmd = eCMD._cmd_wwan2set;
                                }
                            else
                                {
                                // Any other word after wwan is read as a flag index: "wwan 1 off"
                                // gives iWWANIF 1 and blSetWWAN false. A non-numeric word makes
                                // Parse throw FormatException, and Main has no catch around it.
                                iWWANIF = Int32.Parse(args[i + 1]);
                                cmd = eCMD._cmd_setwwan;
                                if (args[i + 2] == "on" || args[i + 2] == "ON" || args[i + 2] == "On")
                                    {
                                    blSetWWAN = true;
                                    }
                                else
                                    {
                                    blSetWWAN = false;
                                    }
                                }

                            }
                        }
                    }

                    // Runs the one command the scan left in cmd.
                    switch (cmd)
                    {
                        case eCMD._cmd_now: //now status
                            now();
                            break;
                        case eCMD._cmd_setbt:
                            now();                  //what's the setting now
                            setBT(blSetBT);         //set bt to new setting
                            now();                  //what's the status after setting
                            break;
                        case eCMD._cmd_setwifi:
                            now();                  //what's the setting now
                            setWIFI(blSetWIFI);     //set wifi to new setting
                            now();                  //what's the status after setting
                            break;
                        case eCMD._cmd_setwwan:
                            // now() comes first because on a first run it seeds WWAN_COUNT and the
                            // Cellular flags that setWWAN reads. setWWANsetting then changes one
                            // flag, setWWAN applies every stored flag to the interfaces, and the
                            // last now() prints the stored flags.
                            now();      //check WWAN situation
                            setWWANsetting(iWWANIF,blSetWWAN);
                            setWWAN();
                            now();
                            break;
                        case eCMD._cmd_status:
                            // Prints each MBN interface ID with its ready state, without writing
                            // the registry.
                            GetAllWWANInterfaces();
                            ShowALLWWANInterfaces();
                            break;
                        case eCMD._cmd_wwanget:
                            // getWWANlist ends by calling getWWAN1, so this command also writes
                            // the first interface's value.
                            getWWANlist();
                            break;
                        case eCMD._cmd_wwan1get:
                            getWWANlist();
                            // getWWAN1 runs a second time here, writing the value already written
                            // by the call inside getWWANlist.
                            getWWAN1();
                            break;
                        case eCMD._cmd_wwan2get:
                            getWWANlist();
                            getWWAN2();
                            break;
                        case eCMD._cmd_wwan1set:
                            // setWWAN1 and setWWAN2 build the mapping table themselves, so no
                            // earlier call is needed here.
                            setWWAN1(setwwan1);
                            break;
                        case eCMD._cmd_wwan2set:
                            setWWAN2(setwwan2);
                            break;
                        default:
                            ShowCommands();
                            break;
                    }
                }
                else
                {
                    ShowCommands();
                }
            // Every command path that returns normally ends here, and the exit code is 0 whatever
            // the commands did.
            printlog("finished");
            return 0;
            }

        #region printf
        static void ShowCommands()
            {
            printlog("csrfctl.exe now: scan RF setting from OS");
            printlog("csrfctl.exe bt <on/off>: turn on/off bt from OS");
            printlog("csrfctl.exe wifi <on/off>: turn on/off wifi from OS");
            printlog("csrfctl.exe wwan status: scan WWAN status from OS");
            printlog("csrfctl.exe wwan <wwan> <on/off>: turn on/off wwan from OS");
            }

        /// <summary>
        /// All program output goes to standard output through this method.
        /// </summary>
        static public void printlog(string log)
            {
            System.Console.WriteLine(log);
            }
        #endregion

        #region RF Relationship
        /// <summary>
        /// Rebuilds the radio list, writes btStatus and wifiStatus, and prints Bluetooth, Wi-Fi and
        /// the stored WWAN flags. On a first run, or when the WMI device count differs from
        /// WWAN_COUNT, it seeds the Cellular flags and WWAN_COUNT instead of reading them back.
        /// </summary>
        public static void now() //up-to-date RF situation
            {
            // Starts from empty state: the radio list, both status flags and both WWAN lists are
            // reset before the new scan.
            if (radios != null)
                {
                radios.Clear();
                }
            blBTstatus = false;
            blWIFIstatus = false;
            if (WWANList != null)
                {
                WWANList.Clear();
                }
            if (WWANList_last != null)
                {
                WWANList_last.Clear();
                }

            // Blocks the thread by polling the WinRT operation's Status every 100 ms. GetResults
            // is called only after the status reports Completed.
            var getRadiosTask = Radio.GetRadiosAsync();
            while (getRadiosTask.Status != Windows.Foundation.AsyncStatus.Completed)
                {
                System.Threading.Thread.Sleep(100);
                }
            radios = new List<Radio>(getRadiosTask.GetResults());

            foreach (var radio in radios)
                {
                if (radio.Kind.Equals(RadioKind.Bluetooth))
                    {
                    try
                        {
                        using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                            {
                            if (regkey != null)
                                {
                                // State names come from the RadioState enum, so "On" is the
                                // spelling that matches here. Off, Disabled and Unknown all count
                                // as off.
                                if (radio.State.ToString()=="ON" || radio.State.ToString() == "On" || radio.State.ToString() == "on")
                                    {
                                    blBTstatus = true;
                                    regkey.SetValue("btStatus", "1", RegistryValueKind.String);
                                    }
                                else
                                    {
                                    blBTstatus = false;
                                    regkey.SetValue("btStatus", "0", RegistryValueKind.String);
                                    }
                                // A 500 ms pause follows each write, so each Bluetooth or Wi-Fi
                                // radio adds half a second to now().
                                System.Threading.Thread.Sleep(500);
                                }
                            regkey.Close();
                            }

                        }
                    catch (Exception ex)
                        {
                        printlog("find out BT, registry error");
                        printlog(ex.ToString());
                        }
                    }
                if (radio.Kind.Equals(RadioKind.WiFi))
                    {
                    try
                        {
                        using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                            {
                            if (regkey != null)
                                {
                                if (radio.State.ToString()=="ON" || radio.State.ToString() == "On" || radio.State.ToString() == "on")
                                    {
                                    blWIFIstatus = true;
                                    regkey.SetValue("wifiStatus", "1", RegistryValueKind.String);
                                    }
                                else
                                    {
                                    // blWIFIstatus is not set here; it already holds false from
                                    // the reset at the top of now().
                                    regkey.SetValue("wifiStatus", "0", RegistryValueKind.String);
                                    }
                                System.Threading.Thread.Sleep(500);
                                }
                            regkey.Close();
                            }

                        }
                    catch (Exception ex)
                        {
                        printlog("find out BT, registry error");
                        printlog(ex.ToString());
                        }
                    }
                if (radio.Kind.Equals(RadioKind.MobileBroadband))
                    {
                    // Only whether this count is nonzero matters, in the WWAN seeding below.
                    iWWAN_count++;
                    }

                }

            #region Searching WWAN
            // Lists network-class PnP devices from one manufacturer through WMI. Each device's
            // Caption is kept, and the number of devices is what WWAN_COUNT is compared with.
            String query = "SELECT * FROM Win32_PnPEntity WHERE PNPClass='Net' AND Manufacturer ='Sierra Wireless Incorporated'";
            ManagementObjectSearcher search = new ManagementObjectSearcher(query);
            List<string> caption = new List<string> { };

            if (search.Get() != null)
                {
                foreach (ManagementObject current in search.Get())
                    {
                    caption.Add(current["Caption"].ToString());
                    }
                }

            string strWWANNo = null;

            // One slot per WMI device, holding the number parsed from the end of its caption.
            int[] wwan_array = new int[caption.Count];//record original registry status
            int wwan_array_count = 0;   //WWAN count

            // Replaced in the read-back branch by an array of the stored length. The print loop
            // reads wwan_array_count entries from it.
            int[] reg_array = new int[2];   //record registry register
            string REG = "Cellular";        //SubKey name

            try
                {
                // If the key cannot be opened, wwan_array_count stays 0 and no Cellular lines are
                // printed.
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {

                        for (int i = 0; i < caption.Count; i++)
                            {
                            strWWANNo = null;
                            // Drops the first 57 characters of the caption, turns '#' into a space
                            // and trims. A remainder "#2" becomes "2", and an empty remainder
                            // becomes "0" below. A caption shorter than 57 characters makes Remove
                            // throw, and the catch then skips the rest of this block.
                            strWWANNo = caption[i].Remove(0, 57).Replace('#', ' ').Trim();
                            if (strWWANNo == String.Empty)
                                {
                                strWWANNo = "0";
                                }
                            // A non-numeric remainder throws FormatException into the same catch.
                            wwan_array[i] = Int32.Parse(strWWANNo);

                            }

                        // A missing WWAN_COUNT, or one that differs from the WMI device count, takes
                        // this branch, which seeds the "Cellular" values with "1" and stores the
                        // count. Otherwise the else branch reads the stored values back.
                        if (regkey.GetValue("WWAN_COUNT") == null || regkey.GetValue("WWAN_COUNT").ToString() != caption.Count.ToString())
                            {
                            foreach (int wwanNo in wwan_array)
                                {
                                // Device number 0 is stored as plain "Cellular" only when now()
                                // counted a mobile broadband radio; otherwise it becomes "Cellular
                                // 0". Device 2 gives "Cellular 2".
                                if (wwanNo == 0 && iWWAN_count!=0)
                                    {
                                    regkey.SetValue("Cellular", "1", RegistryValueKind.String);
                                    }
                                else
                                    {
                                    regkey.SetValue("Cellular " + wwanNo.ToString(), "1", RegistryValueKind.String);
                                    }
                                }
                            // Storing the count sends the next run into the read-back branch, as
                            // long as the device count stays the same.
                            regkey.SetValue("WWAN_COUNT", caption.Count.ToString(), RegistryValueKind.String);
                            }
                        else
                            {
                            // Stored flags are named by position: index 0 is "Cellular", index 1
                            // is "Cellular 2", index 2 is "Cellular 3". A missing or non-integer
                            // value throws into the catch and leaves the later entries of
                            // reg_array at 0, which print as OFF.
                            wwan_array_count = Int32.Parse(regkey.GetValue("WWAN_COUNT").ToString());
                            reg_array = new int[wwan_array_count];
                            for (int i = 0; i < wwan_array_count; i++)
                                {
                                REG = "Cellular";
                                if (i != 0)
                                    {
                                    REG = REG + " " + (i + 1).ToString();
                                    }
                                reg_array[i] = Int32.Parse(regkey.GetValue(REG).ToString());
                                }
                            }

                        }
                    regkey.Close();
                    }

                }
            catch (Exception e)
                {
                printlog("find out WWAN, registry error");
                printlog(e.ToString());
                }

            #endregion


            printlog("Bluetooth is " + (blBTstatus ? "ON" : "OFF"));
            printlog("WiFi is " + (blWIFIstatus ? "ON" : "OFF"));
            printlog("WWAN:");

            // On a first run or after the device count changed, wwan_array_count is still 0, so no
            // Cellular lines follow "WWAN:".
            for (int i = 0; i < wwan_array_count; i++)
                {
                REG = "Cellular";
                if (i != 0)
                    {
                    REG = REG + " " + (i + 1).ToString();
                    }
                // Only a stored 1 prints ON; 0 or any other integer prints OFF.
                printlog(REG + " is " + ((reg_array[i] == 1) ? "ON" : "OFF"));
                }
            }
        
        /// <summary>
        /// Switches each Bluetooth radio in the list from the last now() toward the requested
        /// state. If the list holds no Bluetooth radio, nothing is sent and nothing is printed.
        /// </summary>
        static void setBT(bool input)
            {
            foreach (var radio in radios)
                {
                if (radio.Kind.Equals(RadioKind.Bluetooth))
                    {
                    if (input) // If it is set to true
                        {
                        // SetStateAsync is not awaited. The request is re-issued every 100 ms
                        // until the cached state leaves Off, at most iRadioRetryMax times, so a
                        // radio that cannot be switched does not hang the program.
                        for (int retry = 0; radio.State == RadioState.Off && retry < iRadioRetryMax; retry++) //Needs to retry as it truns on from on to off.
                            {
                            radio.SetStateAsync(RadioState.On);
                            System.Threading.Thread.Sleep(100);
                            }
                        }
                    else
                        {
                        // Both loops test for the opposite state exactly, so a radio that reports
                        // Disabled or Unknown gets no request either way.
                        for (int retry = 0; radio.State == RadioState.On && retry < iRadioRetryMax; retry++) //Needs to retry as it truns on from on to off.
                            {
                            radio.SetStateAsync(RadioState.Off);
                            System.Threading.Thread.Sleep(100);
                            }
                        }

                    // The fresh radio list fetched here is waited for but not stored. The now()
                    // that Main calls next reads the state again.
                    var getRadiosTask = Radio.GetRadiosAsync();
                    while (getRadiosTask.Status != Windows.Foundation.AsyncStatus.Completed)
                        {
                        System.Threading.Thread.Sleep(100);
                        }
                    printlog("setBT finished");
                    }
                }
            }

        /// <summary>
        /// Same steps as setBT, applied to Wi-Fi radios.
        /// </summary>
        static void setWIFI(bool input)
            {
            foreach (var radio in radios)
                {
                if (radio.Kind.Equals(RadioKind.WiFi))
                    {
                    if (input) // If it is set to true
                        {
                        for (int retry = 0; radio.State == RadioState.Off && retry < iRadioRetryMax; retry++) //Needs to retry as it truns on from on to off.
                            {
                            radio.SetStateAsync(RadioState.On);
                            System.Threading.Thread.Sleep(100);
                            }
                        }
                    else
                        {
                        for (int retry = 0; radio.State == RadioState.On && retry < iRadioRetryMax; retry++) //Needs to retry as it truns on from on to off.
                            {
                            radio.SetStateAsync(RadioState.Off);
                            System.Threading.Thread.Sleep(100);
                            }
                        }

                    var getRadiosTask = Radio.GetRadiosAsync();
                    while (getRadiosTask.Status != Windows.Foundation.AsyncStatus.Completed)
                        {
                        System.Threading.Thread.Sleep(100);
                        }
                    printlog("setWFIF finished");
                    }
                }
            }

        /// <summary>
        /// Builds the WWAN mapping table and writes each interface ID under WWAN0, WWAN1 and so on.
        /// It then overwrites row statuses with matching radio states and finishes with getWWAN1.
        /// Each call appends rows, and getWWAN1 and getWWAN2 read rows 0 and 1.
        /// </summary>
        static void getWWANlist()
            {
            GetAllWWANInterfaces(); //get all WWANINterface IDs

            // Row i pairs InterfaceIDs[i] with strInterfaces[i], which GetAllWWANInterfaces filled
            // together.
            for (int i = 0; i < InterfaceIDs.Count; i++)
                {
                structWWANMappingTable tmpStr = new structWWANMappingTable();

                tmpStr.InterfaceID = InterfaceIDs[i];
                tmpStr.InterfaceStatus = strInterfaces[i];

                wwanMappingtable.Add(tmpStr);
                }

            MapIDtoName(); //match connectname by ID

            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {
                        for (int i = 0; i < wwanMappingtable.Count; i++)
                            {
                            // With two interfaces, this writes WWAN0 and WWAN1 holding their IDs,
                            // in GetInterfaces order.
                            regkey.SetValue("WWAN" + i.ToString(), wwanMappingtable[i].InterfaceID, RegistryValueKind.String);
                            }
                        }
                    regkey.Close();
                    }
                }
            catch (Exception e)
                {
                printlog(e.ToString());
                }

            // radios is refreshed here, so the WWAN get and set commands do not need now() first.
            var getRadiosTask = Radio.GetRadiosAsync();
            while (getRadiosTask.Status != Windows.Foundation.AsyncStatus.Completed)
                {
                System.Threading.Thread.Sleep(100);
                }
            radios = new List<Radio>(getRadiosTask.GetResults());

            try
                {
                foreach (var radio in radios)
                    {
                    if (radio.Kind.Equals(RadioKind.MobileBroadband))
                        {

                        using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                            {
                            for (int i = 0; i < wwanMappingtable.Count; i++)
                                {
                                // A radio is matched to a row when its Name equals the adapter
                                // name that MapIDtoName stored. A row with no match keeps its
                                // ready-state text, which is not "On".
                                if (wwanMappingtable[i].ConnectName == radio.Name)
                                    {
                                    printlog("bingo");
                                    // The struct row is copied out, changed and stored back,
                                    // because C# does not allow assigning to a field of a value
                                    // type through a list indexer.
                                    structWWANMappingTable tmp = wwanMappingtable[i];
                                    // The updated row stays in its place, so row order stays
                                    // interface order.
                                    // The status becomes the RadioState name, "On" or "Off", which
                                    // getWWAN1 compares against.
                                    tmp.InterfaceStatus = radio.State.ToString();
                                    wwanMappingtable[i] = tmp;
                                    printlog("hello");
                                    }
                                }
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                printlog("find out WWAN, registry error");
                printlog(e.ToString());
                }
            // Runs for every caller, so get1 and the set1 path write the first interface's value
            // once more after this.
            getWWAN1();
            printlog("getWWANlist finished");
            }

        /// <summary>
        /// Writes a value named by row 0's InterfaceID: "1" when its status is "On", otherwise "0".
        /// With no rows the index throws ArgumentOutOfRangeException, which the catch prints.
        /// </summary>
        static void getWWAN1()
            {
            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {
                        if (wwanMappingtable[0].InterfaceStatus == "On")
                            {
                            regkey.SetValue(wwanMappingtable[0].InterfaceID, "1", RegistryValueKind.String);
                            }
                        else
                            {
                            regkey.SetValue(wwanMappingtable[0].InterfaceID, "0", RegistryValueKind.String);
                            }

                        }
                    regkey.Close();
                    }

                }
            catch (Exception e)
                {
                printlog(e.ToString());
                }
            }

        /// <summary>
        /// Writes row 1's status text itself, such as "On", "Off" or a ready-state name, under its
        /// InterfaceID, rather than 1 or 0. With fewer than two rows the catch prints the index
        /// exception.
        /// </summary>
        static void getWWAN2()
            {
            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {
                        regkey.SetValue(wwanMappingtable[1].InterfaceID, wwanMappingtable[1].InterfaceStatus, RegistryValueKind.String);
                        }
                    regkey.Close();
                    }

                }
            catch (Exception e)
                {
                printlog(e.ToString());
                }
            }

        /// <summary>
        /// Refreshes the table, then sends a software radio request to the MBN interface whose ID
        /// matches row 0, and rewrites that row's registry value through getWWAN1. If no interface
        /// ID matches, no request is sent.
        /// </summary>
        static void setWWAN1(bool blOnOff)
            {
            getWWANlist();

            MbnApi.MbnInterfaceManager objMbnInterfaceManager = new MbnApi.MbnInterfaceManager();
            // A new manager is used for the request, separate from the static one that listed the
            // IDs, and interfaces are matched to the row by ID string.
            MbnApi.IMbnInterface[] interfaceArray = objMbnInterfaceManager.GetInterfaces() as MbnApi.IMbnInterface[];
            foreach (MbnApi.IMbnInterface item in interfaceArray)
                {

                // Row 0 is the first interface in the order the static manager returned when
                // getWWANlist ran.
                if (item.InterfaceID == wwanMappingtable[0].InterfaceID)
                    {
                    // Registers an event sink on the radio-events connection point before the
                    // state request is made, and unregisters it with the cookie after the wait.
                    Guid guid = typeof(MbnApi.IMbnRadioEvents).GUID;
                    MbnApi.IConnectionPoint point;
                    objMbnInterfaceManager.FindConnectionPoint(ref guid, out point);
                    RadioEventsSink eventsSink = new RadioEventsSink();
                    UInt32 uCookie;
                    point.Advise(eventsSink, out uCookie);

                    // The cast asks the COM object for its radio interface through QueryInterface.
                    MbnApi.IMbnRadio radio = (MbnApi.IMbnRadio)item;
                    uint reqID = 0;
                    if (blOnOff)
                        {
                        radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_ON, out reqID);
                        printlog("set on reqID: " + reqID.ToString());
                        }
                    else
                        {
                        radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_OFF, out reqID);
                        printlog("set off reqID: " + reqID.ToString());
                        }
                    // The sink's handlers are empty, so completion is not observed. This fixed
                    // 10-second sleep is the only wait before unadvising.
                    System.Threading.Thread.Sleep(10000);
                    point.Unadvise(uCookie);
                    }
                }
            getWWAN1();
            }

        /// <summary>
        /// Same steps as setWWAN1 for row 1 of the table, ending with getWWAN2.
        /// </summary>
        static void setWWAN2(bool blOnOff)
            {
            getWWANlist();

            MbnApi.MbnInterfaceManager objMbnInterfaceManager = new MbnApi.MbnInterfaceManager();
            MbnApi.IMbnInterface[] interfaceArray = objMbnInterfaceManager.GetInterfaces() as MbnApi.IMbnInterface[];
            foreach (MbnApi.IMbnInterface item in interfaceArray)
                {

                if (item.InterfaceID == wwanMappingtable[1].InterfaceID)
                    {
                    Guid guid = typeof(MbnApi.IMbnRadioEvents).GUID;
                    MbnApi.IConnectionPoint point;
                    objMbnInterfaceManager.FindConnectionPoint(ref guid, out point);
                    RadioEventsSink eventsSink = new RadioEventsSink();
                    UInt32 uCookie;
                    point.Advise(eventsSink, out uCookie);
                    MbnApi.IMbnRadio radio = (MbnApi.IMbnRadio)item;
                    uint reqID = 0;
                    if (blOnOff)
                        {
                        radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_ON, out reqID);
                        printlog("set on reqID: " + reqID.ToString());
                        }
                    else
                        {
                        radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_OFF, out reqID);
                        printlog("set off reqID: " + reqID.ToString());
                        }
                    System.Threading.Thread.Sleep(10000);
                    point.Unadvise(uCookie);
                    }
                }
            getWWAN2();
            }

        /// <summary>
        /// Stores one WWAN flag: port 0 writes "Cellular" and port 2 writes "Cellular 3". The value
        /// is "1" for on and "0" for off, and setWWAN later applies it.
        /// </summary>
        static void setWWANsetting(int port, bool input)
            {
            string REG = "Cellular";
            string iVal = "1";
            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {
                        if (port != 0)
                            {
                            REG = REG + " " + (port + 1).ToString();
                            }
                        if (input) { iVal = "1"; }
                        else { iVal = "0"; }
                        regkey.SetValue(REG, iVal, RegistryValueKind.String);
                        printlog("setWWANsetting set " + REG + " " + iVal);
                        }
                    regkey.Close();
                    }
                }
            catch (Exception e)
                {
                printlog("R/W Registry failed." + Environment.NewLine + e.ToString());
                }
            }

        /// <summary>
        /// Applies the stored Cellular flags to the MBN interfaces by position: flag i goes to
        /// GetInterfaces()[i]. For example, WWAN_COUNT "2", Cellular "1" and Cellular 2 "0" turn
        /// the first interface on and the second off, taking about 20 seconds.
        /// </summary>
        static void setWWAN()
            {
            int wwan_array_count = 0;   //WWAN count
            MbnApi.MbnInterfaceManager objMbnInterfaceManager = new MbnApi.MbnInterfaceManager();
            MbnApi.IMbnInterface[] interfaceArray = objMbnInterfaceManager.GetInterfaces() as MbnApi.IMbnInterface[];

            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null && regkey.GetValue("WWAN_COUNT") != null)
                        {
                        // A missing WWAN_COUNT leaves the count at 0, so reg_array is empty and no
                        // interface is touched.
                        wwan_array_count = Int32.Parse(regkey.GetValue("WWAN_COUNT").ToString());
                        System.Threading.Thread.Sleep(500);
                        }
                    regkey.Close();
                    }

                }
            catch (Exception e)
                {
                printlog("setWWAN1 - find out WWAN, registry error");
                printlog(e.ToString());
                }

            // Sized by the stored count, which can differ from the number of interfaces. Flags
            // beyond the interface count are read but not applied.
            int[] reg_array = new int[wwan_array_count];    //record registry register


            #region let interfaceArray based on reg key setting

            try
                {
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                    if (regkey != null)
                        {
                        // A missing or non-integer flag throws into the catch. Entries from there
                        // on stay 0, and the loop below then requests off for those interfaces.
                        for (int i = 0; i < wwan_array_count; i++)
                            {
                            if (i == 0)
                                {
                                reg_array[i] = Int32.Parse(regkey.GetValue("Cellular").ToString());
                                }
                            else
                                {
                                reg_array[i] = Int32.Parse(regkey.GetValue("Cellular " + (i + 1).ToString()).ToString());
                                }
                            }
                        }
                    regkey.Close();
                    }
                }
            catch (Exception e)
                {
                printlog("setWWAN2 - find out WWAN, registry error");
                printlog(e.ToString());
                }

            #endregion

            #region enable and disable WWAN interface
            // Loops over the interfaces that have a stored flag; an interface beyond the stored
            // flags is left as it is.
            for (int i = 0; i < interfaceArray.Length && i < reg_array.Length; i++)
                {
                //Access the instance in the array
                MbnApi.IMbnInterface item = interfaceArray[i];

                #region enable or disable WWAN

                // A connection point is looked up and a new sink advised for each interface, then
                // unadvised after that interface's 10-second wait.
                Guid guid = typeof(MbnApi.IMbnRadioEvents).GUID;
                MbnApi.IConnectionPoint point;
                objMbnInterfaceManager.FindConnectionPoint(ref guid, out point);
                RadioEventsSink eventsSink = new RadioEventsSink();
                UInt32 uCookie;
                point.Advise(eventsSink, out uCookie);
                MbnApi.IMbnRadio radio = (MbnApi.IMbnRadio)item;
                uint reqID = 0;
                // Only a stored 1 requests on; any other integer requests off.
                if (reg_array[i] == 1)
                    {
                    radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_ON, out reqID);
                    printlog("set on reqID: " + reqID.ToString());
                    }
                else
                    {
                    radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_OFF, out reqID);
                    printlog("set off reqID: " + reqID.ToString());
                    }
                System.Threading.Thread.Sleep(10000);
                point.Unadvise(uCookie);

                #endregion
                }

            #endregion

            }

        #region cross-methods from 3 lists
        /// <summary>
        /// Fills ConnectName for each row from the network adapter whose Id string equals the MBN
        /// InterfaceID. A row with no such adapter keeps a null ConnectName.
        /// </summary>
        static void MapIDtoName()   //mapping two manufacture's API (ConnectionName to InterfaceID) for certainly using.
            {
            NetworkInterface[] networkCard = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < wwanMappingtable.Count; i++)
                {
                foreach (NetworkInterface adapter in networkCard)
                    {
                    if (adapter.Id == wwanMappingtable[i].InterfaceID)
                        {
                        printlog("bingo");
                        structWWANMappingTable tmp = wwanMappingtable[i];
                        // The row is updated in its place, so every row is visited once.
                        tmp.ConnectName = adapter.Name;
                        wwanMappingtable[i] = tmp;
                        printlog("hello");
                        }
                    }
                }
            }

        /// <summary>
        /// Appends each MBN interface's ID and ready-state name to the two parallel static lists,
        /// without clearing either first.
        /// </summary>
        static void GetAllWWANInterfaces()
            {
            if (mbnInfMgrInterface != null)
                {
                MbnApi.IMbnInterface[] interfaceArray = mbnInfMgrInterface.GetInterfaces() as MbnApi.IMbnInterface[];
                foreach (MbnApi.IMbnInterface item in interfaceArray)
                    {
                    InterfaceIDs.Add(item.InterfaceID);
                    strInterfaces.Add(item.GetReadyState().ToString());
                    }
                }
            }

        /// <summary>
        /// Prints each interface ID directly followed by its ready-state name, with no separator,
        /// pairing the two lists by index.
        /// </summary>
        static void ShowALLWWANInterfaces()
            {
            int i = 0;
            foreach (string item in strInterfaces)
                {
                printlog(InterfaceIDs[i] + item);
                i++;
                }
            }
        #endregion
        #endregion
        }

    /// <summary>
    /// Gives Advise an object that implements the MBN radio events interface. Both callbacks are
    /// empty, so notifications arrive and are dropped.
    /// </summary>
    class RadioEventsSink : MbnApi.IMbnRadioEvents
        {
        public RadioEventsSink()
            {
            }
        public void OnRadioStateChange(MbnApi.IMbnRadio newInterface)
            {
            }
        public void OnSetSoftwareRadioStateComplete(MbnApi.IMbnRadio radio, uint reqID, int sw)
            {
            }
        }
}
