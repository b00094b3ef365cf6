using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;


namespace bringup
{
    /// <summary>
    /// The main form of the application. It is minimized and not visible to the user.
    /// </summary>
    public partial class Form1 : Form
    {
        infos current_infos;
        string strPath = @"C:\Users\Public\bringup.xml";

        /// <summary>
        /// Constructor of the form
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Contains information about what to be modified/executed
        /// </summary>
        public class task_item
        {
            /// <summary>
            /// USB device class
            /// </summary>
            public string strClass { get; set; } = "SmartCardReader";
            /// <summary>
            /// USB device InstanceID
            /// </summary>
            public string strInstanceId { get; set; } = @"USB\VID_0BDA&PID_0169&MI_00\6&2F0DBCFF&0&0000";
            /// <summary>
            /// The modification should be applied or not
            /// </summary>
            public bool blEnable { get; set; } = true;
        };

        /// <summary>
        /// Contains information about bringup
        /// </summary>
        public class infos
        {
            /// <summary>
            /// List of application to executes when the form load
            /// </summary>
            public List<info> infos_list = new List<info>();
            public bool DebugKey { get; set; }
        }

        /// <summary>
        /// Contains information about the path of the application should be excuted when the form is loaded
        /// </summary>
        public class info
        {
            /// <summary>
            /// The full path of the application
            /// </summary>
            public string appName { get; set; } = @"C:\Program Files\EvleRen\CloseEvleRen.exe";
            /// <summary>
            /// The command line arguments of the appliection
            /// </summary>
            public string appArgument { get; set; } = "";
            /// <summary>
            /// The name of the process is going to initiate
            /// </summary>
            public string processName { get; set; } = "";
        }

        /// <summary>
        /// Executes the tasks defined in bringup.xml,
        /// and closes the form afterwards.
        /// When command line arguments are passed, bringup.xml is not read.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Load(object sender, EventArgs e)
        {
            List<Process> ps = new List<Process>();
            string[] args = Environment.GetCommandLineArgs();

            // if there are command line arguments
            if (args.Length > 1)
            {
                printlog("Execute applications from commandline");
                // Skip the first args (The path of this setting utility)
                foreach (var item in args.Skip(1))
                {
                    Process p = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = item,
                            Arguments = "",
                            UseShellExecute = true,
                            CreateNoWindow = false,
                            WindowStyle = ProcessWindowStyle.Hidden
                        }
                    };
                    ps.Add(p);
                    printlog(item);
                }
                printlog(string.Format("args.length = {0}", args.Length));
            }
            else // If there are no command line arguments passed
            {
                try
                {
                    printlog("Execute applications from xml");
                    // If bringup.xml is not found, a default XML is generated.
                    if (!File.Exists(strPath))
                    {
                        using (var fs = new FileStream(strPath, FileMode.Create))
                        {
                            infos current_infos = new infos();
                            current_infos.infos_list = new List<info>();
                            XmlSerializer serializer = new XmlSerializer(typeof(infos));

                            info sample = new info
                            {
                                appName = @"C:\Program Files\HardButtonUtility\bringupeveything_magic.exe",
                                appArgument = "",
                                processName = "bringupeveything_magic"
                            };
                            current_infos.infos_list.Add(sample);

                            info sample2 = new info
                            {
                                appName = @"C:\Program Files\HardButtonUtility\COM2_Setter.exe",
                                appArgument = "",
                                processName = "COM2_Setter"
                            };
                            current_infos.infos_list.Add(sample2);
                            current_infos.DebugKey = false;

                            serializer.Serialize(fs, current_infos);
                        }
                    }

                    if (File.Exists(strPath))
                    {
                        using (FileStream fs1 = new FileStream(strPath, FileMode.Open))
                        {
                            XmlSerializer deserializer = new XmlSerializer(typeof(infos));
                            current_infos = (infos)deserializer.Deserialize(fs1);
                            // Execute application
                            foreach (info ifs in current_infos.infos_list)
                            {
                                ps.Add(new Process
                                {
                                    StartInfo = new ProcessStartInfo
                                    {
                                        FileName = ifs.appName,
                                        Arguments = ifs.appArgument,
                                        UseShellExecute = true,
                                        CreateNoWindow = false,
                                        WindowStyle = ProcessWindowStyle.Hidden
                                    }
                                });
                            }
                        }
                    }
                    else
                        printlog(strPath + " not existed");
                }
                catch (Exception ex)
                {
                    printlog(ex.Message);
                    printlog(ex.StackTrace);
                }
            }
            // Execute the collected applications
            foreach (Process p in ps)
            {
                if (File.Exists(p.StartInfo.FileName))
                {
                    printlog("start process: " + p.StartInfo.FileName);
                    p.Start();
                }
                else
                    printlog(p.StartInfo.FileName + " not found");
            }

            this.Close();
        }
        private void printlog(string input)
        {
            Trace.WriteLine(input);
            if ((current_infos != null) && (current_infos.DebugKey == true))
                File.AppendAllText(@"C:\Users\Public\bringup_log.txt", "<" + DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss") + ">" + input + Environment.NewLine);
        }
    }
}
