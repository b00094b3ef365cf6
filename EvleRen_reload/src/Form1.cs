/*
 * Watches for two tray windows by title and starts their programs when they are missing, logging
 * each check to the form's text box. Form1_Load writes default settings to an INI file if it is
 * absent, reads the retry count and delays, waits the start delay, then starts one thread running
 * CheckEvleRen and one running CheckHardButtonUtility. Both loops share iRunCount and
 * iRunCountCheck through Interlocked and log by invoking printlog on the UI thread. A loop that
 * finishes posts WM_CLOSE to the window titled EvleRen_reload, and closing aborts whichever thread
 * is still running.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Ini;
using user32;

namespace EvleRen_reload
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Win32 close message, posted to this form when a watch loop ends.
        /// </summary>
        const int WM_CLOSE = 0x0010;

        string PATH = @"C:\Users\Public\EvleRen_config.ini";
        /// <summary>
        /// Finds from both loops together; a loop stops once this reaches 3 after its own find, so
        /// three finds in total end the next loop that finds its window.
        /// </summary>
        int iRunCountCheck;
        /// <summary>
        /// Passes of both loops together, used to hold off any program start until two passes have
        /// run.
        /// </summary>
        int iRunCount;
        int iRetryMax;
        int iDelayTime;
        int iStartDelayTime;

        bool blShow;

        Mutex mutex = new Mutex();

        System.Threading.Thread threadEvleRen = null;
        System.Threading.Thread threadHardButtonUtility = null;

        IniFile EvleRen_config;

        public Form1()
        {
            InitializeComponent();
            this.FormClosing += Form1_FormClosing;
        }

        /// <summary>
        /// The watcher threads are foreground threads, so they are aborted here; otherwise they
        /// would keep the process alive after the form closes.
        /// </summary>
        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {         
            if (threadEvleRen != null)
            {
                threadEvleRen.Abort();
                threadEvleRen = null;
            }

            if (threadHardButtonUtility != null)
            {
                threadHardButtonUtility.Abort();
                threadHardButtonUtility = null;
            }
        }

        void Form1_Load(object sender, EventArgs e)
        {
            IniFile EvleRen_config = new IniFile(PATH);
            string strDtRunTime = DateTime.Now.ToString();

            printlog("dtRunTime: " + strDtRunTime);

            // Defaults are written only when the file is missing, so values already in an existing
            // file are kept.
            if (!System.IO.File.Exists(PATH))
            {
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "RunTime", strDtRunTime);
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "iRunCount", "0");
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "iRunCountCheck", "0");
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "iRetryMax", "100");
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "iDelayTime", "2000");
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "iStartDelayTime", "10000");
                EvleRen_config.IniWriteValue("EvleRen_Reload_config", "blShow", "False");
            }

            // A missing or malformed value makes bool.Parse or int.Parse throw, which stops the
            // load before any thread is started.
            blShow = bool.Parse(EvleRen_config.IniReadValue("EvleRen_Reload_config", "blShow"));
            iRetryMax = int.Parse(EvleRen_config.IniReadValue("EvleRen_Reload_config", "iRetryMax"));
            iDelayTime = int.Parse(EvleRen_config.IniReadValue("EvleRen_Reload_config", "iDelayTime"));
            iStartDelayTime = int.Parse(EvleRen_config.IniReadValue("EvleRen_Reload_config", "iStartDelayTime"));
            
            if (threadEvleRen != null)
            {
                threadEvleRen.Abort();
                threadEvleRen = null;
            }

            if (threadHardButtonUtility != null)
            {
                threadHardButtonUtility.Abort();
                threadHardButtonUtility = null;
            }

            threadEvleRen = new Thread(new ThreadStart(CheckEvleRen));
            threadEvleRen.Name = "CheckEvleRen";

            threadHardButtonUtility = new Thread(new ThreadStart(CheckEvleRen));
            threadHardButtonUtility.Name = "CheckHardButtonUitlity";

            // This sleep runs on the UI thread, so the form is unresponsive for the delay: 10000
            // ms, that is 10 seconds, by default.
            System.Threading.Thread.Sleep(iStartDelayTime);

            if (threadEvleRen != null)
            {
                // Here threadHardButtonUtility is replaced by a thread that runs
                // CheckHardButtonUtility instead of CheckEvleRen.
                threadHardButtonUtility = new Thread(new ThreadStart(CheckHardButtonUtility));
                threadHardButtonUtility.Name = "CheckHardButtonUitlity";

                threadHardButtonUtility.Start();
            }
            else
            {
                threadHardButtonUtility.Start();
            }

            if (threadEvleRen != null)
            {              
                // A fresh thread replaces the one built earlier, and only this one is started.
                threadEvleRen = new Thread(new ThreadStart(CheckEvleRen));
                threadEvleRen.Name = "CheckEvleRen";

                threadEvleRen.Start();                
            }
             else
            {                
                threadEvleRen.Start();
            }
        }

        /// <summary>
        /// Matches printlog so the worker threads can pass it to Control.Invoke, which blocks until
        /// the UI thread has run it.
        /// </summary>
        private delegate void StringInvocation(string input);

        void CheckEvleRen()
        {
            // Each loop has its own window handle and its own started process.
            IntPtr hwndTest;
            Process process = null;

            // With the defaults of 100 passes and 2000 ms per pass, a loop runs for at most about
            // 200 seconds.
            for (int i = 0; i < iRetryMax; i++)
            {                
                hwndTest = User32_dll.FindWindow(null, "UPANEL_TRAY_WND");

                if (hwndTest != IntPtr.Zero)
                {
                    this.Invoke(new StringInvocation(this.printlog), new object[] { "EvleRen - found it" });

                    Interlocked.Increment(ref iRunCountCheck);
                    if (iRunCountCheck >= 3)
                        break;
                }
                else
                {
                    this.Invoke(new StringInvocation(this.printlog), new object[] { "EvleRen - Not found " + iRunCount.ToString() });

                    // iRunCount counts passes of both loops, not misses, so a restart is launched
                    // only once at least two passes have run, and only while no instance that this
                    // loop started is still running.
                    if (iRunCount >= 2 && (process == null || process.HasExited))
                        process = Process.Start(@"C:\Program Files\EvleRen\EvleRen.exe");
                }


                // Counted on every pass, found or not, so a pass of either loop moves both loops
                // toward their first program start.
                Interlocked.Increment(ref iRunCount);
                System.Threading.Thread.Sleep(iDelayTime);
            }

            // Closing this form triggers Form1_FormClosing, which aborts the other watcher if it
            // is still looping.
            hwndTest = User32_dll.FindWindow(null, "EvleRen_reload");
            if (hwndTest != IntPtr.Zero)
                User32_dll.PostMessage(hwndTest, WM_CLOSE, 0, 0);
           
        }

        /// <summary>
        /// Same loop as CheckEvleRen for the hard-button tray window, sharing its counters, so
        /// finds and passes of either loop count toward both.
        /// </summary>
        void CheckHardButtonUtility()
        {
            IntPtr hwndTest;
            Process process = null;
            for (int i = 0; i < iRetryMax; i++)
            {                
                hwndTest = User32_dll.FindWindow(null, "HARDBUTTON_UTIL_TRAY_WND");

                if (hwndTest != IntPtr.Zero)
                {
                    this.Invoke(new StringInvocation(this.printlog), new object[] { "HardButtonUtility - found it" });

                    Interlocked.Increment(ref iRunCountCheck);
                    if (iRunCountCheck >= 3)
                        break;
                }
               else
                {
                    this.Invoke(new StringInvocation(this.printlog), new object[] { "HardButtonUtility - Not found " + iRunCount.ToString() });                    

                    if (iRunCount >= 2 && (process == null || process.HasExited))
                        process = Process.Start(@"C:\Program Files\HardButtonUtility\HardButtonUtility.exe");
                }


                Interlocked.Increment(ref iRunCount);
                System.Threading.Thread.Sleep(iDelayTime);
            }

            hwndTest = User32_dll.FindWindow(null, "EvleRen_reload");
            if (hwndTest != IntPtr.Zero)
                User32_dll.PostMessage(hwndTest, WM_CLOSE, 0, 0);
           
        }
        
        /// <summary>
        /// Serializes appends to the text box; both watchers reach it through Invoke on the UI
        /// thread.
        /// </summary>
        void printlog(string input)
        {
            mutex.WaitOne();
            this.tbMsg.AppendText(input + Environment.NewLine);
            mutex.ReleaseMutex();
        }
    }
}
