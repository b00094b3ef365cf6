/*
 * A single-instance console tool that loads its settings from an XML file in the public user
 * folder, first writing one with default values if none exists. It then runs a worker thread that
 * polls for a top-level window titled "MainDlg". When that window has the topmost extended style,
 * the thread posts SW_TO_MAIN_EXIT to a window titled "UPANEL_TRAY_WND". CloseTime 1 stops after
 * the first such hit, 2 repeats forever, and any other value exits at once. Each scan is
 * serialized with other processes through the named "ScanEvleRen" mutex, and DelayTime sets the
 * pause between scans in milliseconds.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace CloseEvleRen {
    class Program {
        /// <summary>
        /// Named mutex created by the first copy; its existence makes any later copy return at
        /// start.
        /// </summary>
        private static Mutex mutexCloseEvleRen;
        private const string strMutexCloseEvleRen = "CloseEvleRen";
        private const string strPath = @"C:\Users\Public\CloseEvleRen.xml";
        /// <summary>
        /// Loaded in Main before the thread starts; the scans read DelayTime from it.
        /// </summary>
        private static CloseEvleRenXml currentXML;

        private static bool blLoop = false;
        /// <summary>
        /// The ScanEvleRen result that ends ScanEvleRenLoop; it is set true for CloseTime 1.
        /// </summary>
        private static bool blFirst = false;

        private static Mutex mutexScanEvleRen;
        private const string strMutexScanEvleRen = "ScanEvleRen";

        private static Thread CloseEvleRenThd;

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref My_lParam lParam);
        public struct My_lParam {
            public int i;
            public string s;
        }
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);
        public struct COPYDATASTRUCT {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, ref My_lParam lParam);
        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);


        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private static IntPtr hwndMainDlg;
        private static IntPtr hwndTrayWnd;


        private const int WM_APP = 0x8000;
        private const int SW_TO_MAIN = WM_APP + 0x44C;
        /// <summary>
        /// Private application message: 0x8000 + 0x578 = 0x8578.
        /// </summary>
        private const int SW_TO_MAIN_EXIT = WM_APP + 0x578;
        private const int WM_USER = 0x0400;
        private const int UWM_CLOSE_MODAL_DLG = WM_USER + 0x3E9;
        private const int WM_COMMAND = 0x0111;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Index that makes GetWindowLong return the extended window style.
        /// </summary>
        private const int GWL_EXSTYLE = (-20);
        private const int WS_EX_TOPMOST = 0x00000008;

        static void Main(string[] args) {

            // An existing mutex of this name means another copy is running, so this one does
            // nothing.
            if (Mutex.TryOpenExisting(strMutexCloseEvleRen, out mutexCloseEvleRen) == true) {
                return;
            } else {
                mutexCloseEvleRen = new Mutex(true, strMutexCloseEvleRen);
                mutexCloseEvleRen.WaitOne(200);
            }

            Console.Title = strMutexCloseEvleRen;

            // A missing file is created holding the defaults: CloseTime 1, DelayTime 500, DebugKey
            // false.
            if (!File.Exists(strPath)) {
                using (FileStream fs = new FileStream(strPath, FileMode.Create)) {
                    XmlSerializer xs = new XmlSerializer(typeof(CloseEvleRenXml));
                    xs.Serialize(fs, new CloseEvleRenXml());
                }
            }

            if (File.Exists(strPath)) {
                // The file is always read back, so values edited in it take effect on the next
                // start.
                using (FileStream fs1 = new FileStream(strPath, FileMode.Open)) {
                    XmlSerializer xs1 = new XmlSerializer(typeof(CloseEvleRenXml));
                    currentXML = (CloseEvleRenXml)xs1.Deserialize(fs1);
                }
            }

            // Any CloseTime other than 1 or 2 returns before a thread is created.
            switch (currentXML.CloseTime) {
                case 1:
                    blFirst = true;
                    CloseEvleRenThd = new Thread(ScanEvleRenLoop);
                    break;
                case 2:
                    blFirst = false;
                    CloseEvleRenThd = new Thread(ScanEvleRenLoopForever);
                    break;
                default:
                    return;
            }

            CloseEvleRenThd.Name = "CloseEvleRenThd";
            CloseEvleRenThd.Start();
            // Main waits here until the scan thread ends; in mode 2 that never happens.
            CloseEvleRenThd.Join();

            mutexCloseEvleRen.ReleaseMutex();
        }

        private static void ScanEvleRenLoop() {
            while (true) {
                // ScanEvleRen returns true only after a topmost MainDlg was found, so the loop
                // ends on the first hit. A missed mutex wait or an absent window returns false and
                // sleeps DelayTime (500 ms by default) before retrying.
                if (ScanEvleRen() == blFirst) {
                    break;
                } else {
                    System.Threading.Thread.Sleep(currentXML.DelayTime);
                }
            }
        }

        private static void ScanEvleRenLoopForever() {
            while (true) {
                // The result is ignored, so the scan repeats every DelayTime for as long as the
                // process runs.
                ScanEvleRen();
                System.Threading.Thread.Sleep(currentXML.DelayTime);
            }
        }

        private static bool ScanEvleRen() {
            //程序是否允许多开
            // The mutex is opened or created once, not owned, and kept for the later scans.
            if (mutexScanEvleRen == null && Mutex.TryOpenExisting(strMutexScanEvleRen, out mutexScanEvleRen) == false) {
                mutexScanEvleRen = new Mutex(false, strMutexScanEvleRen);
            }
            // Waits at most 200 ms for the shared ScanEvleRen mutex; a scan that does not get it
            // finds nothing this time.
            if (!mutexScanEvleRen.WaitOne(200)) {
                return false;
            }

            //查找DashON主窗口是否创建
            hwndMainDlg = FindWindow(null, "MainDlg");
            // A MainDlg that exists but is not topmost counts as no hit.
            if (hwndMainDlg != IntPtr.Zero && IsWindowTopMost(hwndMainDlg)) {
                hwndTrayWnd = FindWindow(null, "UPANEL_TRAY_WND");
                if (hwndTrayWnd != IntPtr.Zero) {
                    // PostMessage returns without waiting for the target, so the sleep gives it
                    // time before the mutex is released to other scanners.
                    PostMessage(hwndTrayWnd, SW_TO_MAIN_EXIT, 0, 0);
                    System.Threading.Thread.Sleep(currentXML.DelayTime);
                }
                // Both paths release the mutex so that scans in other processes sharing the name
                // are not blocked.
                mutexScanEvleRen.ReleaseMutex();
                return true;
            } else {
                mutexScanEvleRen.ReleaseMutex();
                return false;
            }
        }

        public static bool IsWindowTopMost(IntPtr hWnd) {
            // Tests one bit of the extended style: 0x00040108 & 0x8 gives 0x8, so the result is
            // true.
            return (GetWindowLong(hWnd, GWL_EXSTYLE) & WS_EX_TOPMOST) == WS_EX_TOPMOST;
        }

    }
}
