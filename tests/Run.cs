/*
 * Gives each test its own temporary folder and starts programs there with an environment of its
 * own. MONO_REGISTRY_PATH points Mono's registry into the folder, so stored values can be read
 * back from its files. Proc collects standard output and error into one buffer as they arrive.
 * Tests wait on a Proc with Exit or WaitForOutput, and a using block kills a process still running
 * at the end. Exe finds each built program from the suite root, located by walking up from the
 * test's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>Tests that open windows on the X display run one at a time.</summary>
    [Xunit.CollectionDefinition("X display")]
    public class XDisplay { }

    /// <summary>A working directory of the test's own, with a registry that holds HKLM\SOFTWARE\EvleRen.</summary>
    public class WorkDir
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The last folder name of the test's base directory. For a base of .../bin/Debug/ it is
        /// Debug, and Exe("csrfctl") then gives Root/csrfctl/bin/Debug/csrfctl.exe.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
        /// <summary>
        /// The GUID in "N" form, 32 hex digits, makes each folder unique.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Copied into every process started from this folder, overriding inherited variables of
        /// the same name.
        /// </summary>
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        public WorkDir(bool evleRenKey = true)
        {
            Directory.CreateDirectory(Path);
            // Mono keeps its registry under this folder, so each test starts with an empty
            // registry.
            Env["MONO_REGISTRY_PATH"] = File("registry");
            if (evleRenKey)
                Directory.CreateDirectory(File("registry/LocalMachine/software/evleren"));
        }

        /// <summary>
        /// Unlike System.Management, which throws ManagementException for a property the instance
        /// does not have, this stub gives null. Values here are always the strings from the file,
        /// never typed values.
        /// </summary>
        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Suite.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public string File(string name) { return System.IO.Path.Combine(Path, name); }

        /// <summary>
        /// A missing file reads as "", which the WaitFor conditions in the tests rely on.
        /// </summary>
        public string Read(string name) { return System.IO.File.Exists(File(name)) ? System.IO.File.ReadAllText(File(name)) : ""; }

        public void Write(string name, string text) { System.IO.File.WriteAllText(File(name), text); }

        /// <summary>A value under HKLM\SOFTWARE\EvleRen, read from Mono's registry file.</summary>
        public string Registry(string name)
        {
            // When the key has no values.xml, Read gives "" and XElement.Parse throws. When the
            // file exists, a value that is absent gives null.
            var values = System.Xml.Linq.XElement.Parse(Read("registry/LocalMachine/software/evleren/values.xml"));
            return values.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        /// <summary>Built program, in the folder of its name, e.g. Exe("csrfctl").</summary>
        public static string Exe(string program)
        {
            return System.IO.Path.Combine(Root, program, "bin", Configuration, program + ".exe");
        }

        public Proc Start(string fileName, params string[] args)
        {
            return new Proc(this, fileName, args);
        }

        public Proc Mono(string exe, params string[] args)
        {
            return Start("mono", new[] { exe }.Concat(args).ToArray());
        }

        /// <summary>Polls until the condition holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var sw = Stopwatch.StartNew();
            // The condition is checked before the time, so one that already holds returns at once.
            // After that it is rechecked every 100 ms.
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>A started process whose output is collected as it comes.</summary>
    public class Proc : IDisposable
    {
        public readonly Process Process;
        readonly StringBuilder output = new StringBuilder();

        public Proc(WorkDir dir, string fileName, string[] args)
        {
            // Each argument is wrapped in double quotes and the arguments are joined by spaces, so
            // one containing spaces stays a single argument.
            var info = new ProcessStartInfo(fileName, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir.Path,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            foreach (var e in dir.Env)
                info.EnvironmentVariables[e.Key] = e.Value;
            Process = new Process { StartInfo = info };
            // The handlers run on other threads, hence the lock. Null Data marks the end of a
            // stream and is not stored.
            Process.OutputDataReceived += (s, e) => { lock (output) if (e.Data != null) output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (s, e) => { lock (output) if (e.Data != null) output.AppendLine(e.Data); };
            Process.Start();
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public bool WaitForOutput(string text, int seconds = 20)
        {
            return WorkDir.WaitFor(() => Output.Contains(text), seconds);
        }

        /// <summary>Waits for the end and gives the exit code; -1000 when it did not end in time.</summary>
        public int Exit(int seconds = 60)
        {
            // WaitForExit with a timeout returns false when the process is still running.
            if (!Process.WaitForExit(seconds * 1000))
                return -1000;
            // Waiting again without a timeout lets the asynchronous output readers finish, so
            // Output is complete before the exit code is returned.
            Process.WaitForExit();
            return Process.ExitCode;
        }

        public void Dispose()
        {
            // Kills a process still running. The exception raised when the process is no longer
            // available is ignored.
            try { if (!Process.HasExited) Process.Kill(); } catch (InvalidOperationException) { }
        }
    }
}
