/*
 * A command-line tool that reads or changes which SIM slot a WWAN modem uses, reports the modem's
 * ready state, and returns its result through the process exit code. Main chooses a path from the
 * arguments: "wwan… status N" asks the Mobile Broadband COM API, "get PORT" queries the slot, and
 * "PORT SLOT" sets it. Any other input lists WMI POTS modems and pairs them with WWAN network
 * interfaces. The slot paths write AT commands to com9 or com16 and wait fixed delays. Meanwhile
 * Wwanatport_DataReceived parses replies on the serial event thread into the static strUIMS and
 * strQDSIM fields, which GetWwanSIMSlot reads after the delays.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using MbnApi;
using Microsoft.Win32;

namespace wwanatcommand
{
    class Program
    {
        /// <summary>
        /// One WMI POTS modem entry, later linked to a WWAN network interface whose description
        /// matches it.
        /// </summary>
        struct Modem
        {
            public string Name;
            public string AttachedTo;
            public string PNPDeviceID;
            /// <summary>
            /// Filled only when a matching WWAN interface is found; otherwise it stays null.
            /// </summary>
            public string InterfaceID;
        }
        /// <summary>
        /// Sentinel "-1" means no slot reply has been parsed yet; strQDSIM uses the same convention
        /// for the com16 modem.
        /// </summary>
        private static string strUIMS = "-1";
        private static string strQDSIM = "-1";
        /// <summary>
        /// Starts at -1 so the early-return and error paths report -1 unless a later step assigns
        /// it.
        /// </summary>
        private static int returncode = -1;
        /// <summary>
        /// Exit codes are offset by path so a caller can tell them apart. Status returns 60 plus
        /// the ready-state code: 62 means no SIM, 59 means the index is out of range, and -940
        /// means the index is not a number. Get returns 100 plus the slot. Set returns 0 or -1.
        /// </summary>
        static int Main(string[] args)
        {
            string slot = "0";

            if (args.Length == 0)
            {
                return returncode;
            }

            if (args.GetLength(0) > 1 && args.GetLength(0) >= 2)//如果輸入參數數量至少2個
            {
                // If the first argument contains "wwan" but the status form is incomplete, control
                // falls through to the modem enumeration below instead of returning.
                if (args[0].ToLower().Contains("wwan"))//如果wwan0存在
                {
                    if (args[1].ToLower() == "status" && args.Length > 2) //獲取wwan0ready state
                    {
                        returncode = GetWwanStatusMbn(args[2].ToLower());
                        return returncode + 60;
                    }
                }
                else if (args[0].ToLower() == "get")
                {
                    // slot keeps its default "0" when the port is neither com9 nor com16, so get
                    // then exits with 100.
                    GetWwanSIMSlot(args[1].ToLower(), ref slot);
                    // An unparsable slot makes TryParse set returncode to 0. The "-1" sentinel,
                    // returned when no reply arrived, parses to -1 and exits with 99.
                    Int32.TryParse(slot, out returncode);
                    printlog(slot);
                    // The slot text is written even when it is the "-1" sentinel.
                    using (RegistryKey DashONkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                        DashONkey.SetValue("WWAN0Slot", slot, RegistryValueKind.String);
                        Thread.Sleep(500);
                        DashONkey.Close();
                    }
                    return returncode + 100;
                }
                else//如果沒有wwan0存在
                {
                    try//依照參數設定SIM卡槽設定
                    {
                        // As on the get path, the port is lower-cased, so "COM9" matches the
                        // "com9" check in SetWwanSIMSlot.
                        string port = args[0].ToLower();
                        // The slot is passed as raw text; SetWwanSIMSlot parses it and logs it if
                        // it is invalid.
                        slot = args[1];
                        SetWwanSIMSlot(port, slot);
                    }
                    catch (Exception error)
                    {
                        printlog("arg[0]=" + args[0] + ", arg[1]=" + args[1]);
                        printlog("ex:" + error.ToString());
                        // returncode is still -1 here, because only the get and status paths
                        // assign it.
                        return returncode;
                    }
                    // Returns 0 even for an unknown port or a non-numeric slot, because
                    // SetWwanSIMSlot only logs those cases and does not throw.
                    return 0;
                }
            }
            //查詢modem port
            ManagementObjectSearcher ModemInforSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_POTSModem");
            // Collects every POTS modem reported by WMI so each can be paired with a WWAN
            // interface by its name.
            List<Modem> modems = new List<Modem>();
            if (ModemInforSearcher.Get() != null)
            {
                foreach (ManagementObject ModemInfor in ModemInforSearcher.Get())
                {
                    var modem = new Modem();
                    modem.Name = ModemInfor["Name"].ToString();
                    modem.AttachedTo = ModemInfor["AttachedTo"].ToString();
                    modem.PNPDeviceID = ModemInfor["PNPDeviceID"].ToString();
                    modems.Add(modem);
                }
            }
            else
            {
                printlog("CANNOT FOUND MODEM");
                return -1;
            }


            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in allInterfaces)
            {
                // Only interfaces of type Wwanpp are paired; for each one, every modem collected
                // so far is compared.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp)
                {
                    for (int i = 0; i < modems.Count; i++)
                    {
                        string modemHeader = null;
                        string modemHeader_num = null;
                        string niHeader = null;
                        string niHeader_num = null;
                        try
                        {
                            // Pairing compares the first word and the text after '#'. For example,
                            // "Foo Modem #2" against "Foo Adapter #2" gives "Foo"/"2" on both
                            // sides and matches. A name without '#' counts as "0".
                            modemHeader = modems[i].Name.Split(' ')[0];
                            if (modems[i].Name.Split('#').Length < 2)
                            {
                                modemHeader_num = "0";
                            }
                            else
                            {
                                modemHeader_num = modems[i].Name.Split('#')[1];
                            }
                            niHeader = networkInterface.Description.Split(' ')[0];
                            if (networkInterface.Description.Split('#').Length < 2)
                            {
                                niHeader_num = "0";
                            }
                            else
                            {
                                niHeader_num = networkInterface.Description.Split('#')[1];
                            }
                        }
                        catch (Exception error)
                        {
                            printlog("Get header and header_num fail");
                            printlog("modems[i+1].Nmae: " + modems[i].Name);
                            printlog("networkInterface.Description" + networkInterface.Description);
                            return -1;
                        }

                        // Modem is a struct, so modems[i] yields a copy. The copy gets the
                        // interface Id and is appended at the end in place of the entry removed at
                        // i.
                        if (modemHeader == niHeader && modemHeader_num == niHeader_num)
                        {
                            var modem = modems[i];
                            modems.RemoveAt(i);
                            modem.InterfaceID = networkInterface.Id;
                            modems.Add(modem);
                        }
                    }

                    printlog("Description:" + networkInterface.Description);
                    printlog("Id:" + networkInterface.Id);
                }
            }

            // The pairing is kept only in memory; the visible result is the logged description and
            // Id of each WWAN interface.
            return 0;
        }
        /// <summary>
        /// Maps the ready state of the Nth Mobile Broadband interface to 0–8. It returns -1 when
        /// there is no manager or the index is out of range, and -1000 when the index is not an
        /// integer.
        /// </summary>
        private static int GetWwanStatusMbn(string inputIF)
        {
            int WwanIF = 0;
            if (Int32.TryParse(inputIF, out WwanIF) == false)
            {
                return -1000;
            }
            //MBN method
            IMbnInterfaceManager MBN_INTERFACE_MANAGER = (MbnInterfaceManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1"))) as IMbnInterfaceManager;
            IMbnInterface[] MbnInterfaces = null;
            var readyState = new List<MBN_READY_STATE>();

            // If the COM object cannot be cast to IMbnInterfaceManager, the manager is null,
            // MbnInterfaces stays null, and the method returns -1.
            if (MBN_INTERFACE_MANAGER != null)
            {
                MbnInterfaces = MBN_INTERFACE_MANAGER.GetInterfaces() as IMbnInterface[];
                foreach (IMbnInterface mbnIF in MbnInterfaces)
                {
                    // States are stored in the order GetInterfaces returns the interfaces, so
                    // index N refers to the Nth interface in that array.
                    readyState.Add(mbnIF.GetReadyState());
                }
            }
            int rs = 0;
            if (MbnInterfaces != null && WwanIF >= 0 && WwanIF < MbnInterfaces.Length)
            {
                // Each case returns the enum's own numeric value, for example BAD_SIM (0x3) gives
                // 3. Values not listed in the enum fall to the default of 0, the same as OFF.
                switch (readyState[WwanIF])
                {
                    case MBN_READY_STATE.MBN_READY_STATE_OFF:
                        {
                            rs = 0;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_INITIALIZED:
                        {
                            rs = 1;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_SIM_NOT_INSERTED:
                        {
                            rs = 2;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_BAD_SIM:
                        {
                            rs = 3;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_FAILURE:
                        {
                            rs = 4;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_NOT_ACTIVATED:
                        {
                            rs = 5;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_DEVICE_LOCKED:
                        {
                            rs = 6;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_DEVICE_BLOCKED:
                        {
                            rs = 7;
                            break;
                        }
                    case MBN_READY_STATE.MBN_READY_STATE_NO_ESIM_PROFILE:
                        {
                            rs = 8;
                            break;
                        }
                    default:
                        {
                            rs = 0;
                            break;
                        }
                }

                return rs;
            }
            return -1;


        }
        /// <summary>
        /// Sends the slot-change commands for the modem on com9 or com16 and records the slot in
        /// the WWAN0Slot registry value. Any other port name sends nothing and writes nothing.
        /// </summary>
        private static void SetWwanSIMSlot(string port, string simslot)
        {
            int slotNumber;
            // Parsing first means a non-numeric slot aborts before any port is opened.
            if (!Int32.TryParse(simslot, out slotNumber))
            {
                printlog("Invalid SIM slot: " + simslot);
                return;
            }

            SerialPort Wwanatport = new SerialPort();//初始Serial Port控制物件Wwanatport
            Wwanatport.PortName = port;//選擇com port
            Wwanatport.BaudRate = 115200;//設定傳輸速率
            Wwanatport.ReadTimeout = 5000;//如果5秒内沒讀到資料則觸發Timeout，設定Timeout時間
            // Replies arrive on a separate thread through this handler. Nothing here waits on a
            // read, so the fixed sleeps are the only pacing between commands.
            Wwanatport.DataReceived += new SerialDataReceivedEventHandler(Wwanatport_DataReceived);//設定非同步delegate 功能

            if (port == "com9")
            {
                if (Wwanatport.IsOpen)//如果port開啓，要請使用者先關閉Port
                {
                    printlog("COM9 is busy");
                }
                else
                {
                    Wwanatport.Open();//打開Port
                    Wwanatport.Write("ATE0\r\n");//關閉 echo
                    // No reply is awaited; each 500 ms pause gives the modem time to handle a
                    // command before the next one is written.
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT!ENTERCND=\"A710\"\r\n");//解密
                    Thread.Sleep(500);//延遲0.5second
                    // The slot is re-formatted from the parsed integer, so an argument of "01" is
                    // sent as 1.
                    Wwanatport.Write("AT!UIMS=" + slotNumber.ToString() + "\r\n");//設定SIM卡槽
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT!UIMS?\r\n");//取出SIM卡槽設定
                    Thread.Sleep(500);//延遲0.5second
                    using (RegistryKey DashONkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                        // The registry gets the original argument text, so "01" is stored as "01",
                        // not 1.
                        DashONkey.SetValue("WWAN0Slot", simslot, RegistryValueKind.String);
                        Thread.Sleep(500);
                        DashONkey.Close();
                    }
                }
                Thread.Sleep(500);//延遲0.5second
            }
            if (port == "com16")
            {
                if (Wwanatport.IsOpen)//如果port開啓，要請使用者先關閉Port
                {
                    printlog("COM16 is busy");
                }
                else
                {
                    Wwanatport.Open();//打開Port
                    Wwanatport.Write("ATE0\r\n");//關閉 echo
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT+QDSIM=" + slotNumber.ToString() + "\r\n");//設定SIM卡槽
                    Thread.Sleep(500);//延遲0.5second
                    // AT+CFUN=1,1 is the 3GPP command for full functionality with a module reset.
                    // It is sent after the slot change.
                    Wwanatport.Write("AT+CFUN=1,1\r\n");//重新啟動模組
                    Thread.Sleep(500);//延遲0.5second
                    using (RegistryKey DashONkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvleRen", true))
                    {
                        DashONkey.SetValue("WWAN0Slot", simslot, RegistryValueKind.String);
                        Thread.Sleep(500);
                        DashONkey.Close();
                    }
                }
                Thread.Sleep(500);//延遲0.5second
            }


            // Only com9 and com16 ever open the port, so other names reach here with nothing to
            // close.
            if (Wwanatport.IsOpen)
            {
                Wwanatport.Close();//離開programm前記得關閉port
            }
        }
        /// <summary>
        /// Queries the slot on com9 or com16 and returns whatever the handler has parsed after the
        /// delays. A port it does not recognise leaves simslot unchanged.
        /// </summary>
        private static void GetWwanSIMSlot(string port, ref string simslot)
        {
            SerialPort Wwanatport = new SerialPort();//初始Serial Port控制物件Wwanatport
            Wwanatport.PortName = port;//選擇com port
            Wwanatport.BaudRate = 115200;//設定傳輸速率
            Wwanatport.ReadTimeout = 5000;//如果5秒内沒讀到資料則觸發Timeout，設定Timeout時間
            Wwanatport.DataReceived += new SerialDataReceivedEventHandler(Wwanatport_DataReceived);//設定非同步delegate 功能

            if (port == "com9")
            {
                if (Wwanatport.IsOpen)//如果port開啓，要請使用者先關閉Port
                {
                    printlog("COM9 is busy");
                }
                else
                {
                    Wwanatport.Open();//打開Port
                    Wwanatport.Write("ATE0\r\n");//關閉 echo
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT!ENTERCND=\"A710\"\r\n");//解密
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT!UIMS?\r\n");//取出SIM卡槽設定
                    // The reply is parsed asynchronously; about one second of sleeps passes before
                    // strUIMS is read below.
                    Thread.Sleep(500);//延遲0.5second
                }
                Thread.Sleep(500);//延遲0.5second
                // Assigned even when the port was busy or the modem did not answer. In that case
                // simslot gets "-1" or a value parsed earlier in this process.
                simslot = strUIMS;
            }
            if (port == "com16")
            {
                if (Wwanatport.IsOpen)//如果port開啓，要請使用者先關閉Port
                {
                    printlog("COM16 is busy");
                }
                else
                {
                    Wwanatport.Open();//打開Port
                    Wwanatport.Write("ATE0\r\n");//關閉 echo
                    Thread.Sleep(500);//延遲0.5second
                    Wwanatport.Write("AT+QDSIM?\r\n");//取出SIM卡槽設定
                    Thread.Sleep(500);//延遲0.5second
                }
                Thread.Sleep(500);//延遲0.5second
                // Same as com9: with no "+QDSIM: " reply, the sentinel "-1" is returned.
                simslot = strQDSIM;
            }
            if (Wwanatport.IsOpen)
            {
                Wwanatport.Close();//離開programm前記得關閉port
            }
        }
        /// <summary>
        /// Handles data from both ports and updates whichever static field matches the reply
        /// prefix. It can run on a different thread from the caller.
        /// </summary>
        private static void Wwanatport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //收資料-簡單string, char
            string strInput = ((SerialPort)sender).ReadExisting();
            // For example, "\r\n!UIMS: 1\r\n\r\nOK\r\n" becomes "!UIMS: 1    OK" after line breaks
            // turn into spaces and the ends are trimmed.
            strInput = strInput.Replace('\n', ' ').Replace('\r', ' ').Trim();

            if (strInput.Contains("!UIMS: "))
            {
                string[] str = Regex.Split(strInput, ": ");
                // Because the input contains ": ", the split always gives at least two parts, so
                // str[1] exists. In the example above, str[1] is "1    OK".
                if (str.Length != 0)
                {
                    // Only the first character is kept, so the slot is read as a single digit.
                    strUIMS = str[1].Substring(0, 1);
                }
            }

            if (strInput.Contains("+QDSIM: "))
            {
                string[] str = Regex.Split(strInput, ": ");
                if (str.Length != 0)
                {
                    strQDSIM = str[1].Substring(0, 1);
                }
            }
        }
        /// <summary>
        /// All diagnostics go to standard output; nothing is written to a file.
        /// </summary>
        private static void printlog(String input)
        {
            Console.WriteLine(input);
        }
    }
}
