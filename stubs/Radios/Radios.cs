// Stand-in for the WinRT radio API (Windows.Foundation, Windows.Devices.Radios) that csrfctl and
// CsRfLedCtl call; see README.md. The radios are a text file shared by every program, one radio a
// line: KIND STATE NAME (for example "MobileBroadband On wwan0"). Its path is $RADIOS_FILE, or
// radios.txt in the working directory. Only the members that the programs call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    /// <summary>An operation whose work is already done when it is handed out.</summary>
    internal class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult result;
        public CompletedOperation(TResult result) { this.result = result; }
        public AsyncStatus Status { get { return AsyncStatus.Completed; } }
        public TResult GetResults() { return result; }
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioKind { Other = 0, WiFi = 1, MobileBroadband = 2, Bluetooth = 3, FM = 4 }

    public enum RadioState { Unknown = 0, On = 1, Off = 2, Disabled = 3 }

    public enum RadioAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }

    public sealed class Radio
    {
        private static readonly object fileLock = new object();
        private static readonly List<Radio> watched = new List<Radio>();
        private static Thread watcher;
        private TypedEventHandler<Radio, object> stateChanged;

        public RadioKind Kind { get; private set; }
        public RadioState State { get; private set; }
        public string Name { get; private set; }

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("RADIOS_FILE") ?? "radios.txt"; }
        }

        /// <summary>Reads the radio file; lines that do not parse are passed over.</summary>
        private static List<Radio> ReadFile()
        {
            var list = new List<Radio>();
            if (!File.Exists(FilePath))
                return list;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                RadioKind kind;
                RadioState state;
                if (parts.Length == 3 && Enum.TryParse(parts[0], true, out kind) && Enum.TryParse(parts[1], true, out state))
                    list.Add(new Radio { Kind = kind, State = state, Name = parts[2].Trim() });
            }
            return list;
        }

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            lock (fileLock)
            {
                return new CompletedOperation<IReadOnlyList<Radio>>(ReadFile());
            }
        }

        /// <summary>Writes the new state to this radio's line of the file, then raises StateChanged.</summary>
        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            bool changed;
            lock (fileLock)
            {
                List<Radio> all = ReadFile();
                Radio mine = all.FirstOrDefault(r => r.Name == Name);
                if (mine == null)
                    return new CompletedOperation<RadioAccessStatus>(RadioAccessStatus.DeniedBySystem);
                mine.State = value;
                File.WriteAllLines(FilePath, all.Select(r => r.Kind + " " + r.State + " " + r.Name).ToArray());
                changed = State != value;
                State = value;
            }
            if (changed && stateChanged != null)
                stateChanged(this, null);
            return new CompletedOperation<RadioAccessStatus>(RadioAccessStatus.Allowed);
        }

        /// <summary>
        /// Raised when this radio's state changes, by this process or, seen by a background poll of
        /// the file, by another one.
        /// </summary>
        public event TypedEventHandler<Radio, object> StateChanged
        {
            add
            {
                lock (fileLock)
                {
                    stateChanged += value;
                    if (!watched.Contains(this))
                        watched.Add(this);
                    if (watcher == null)
                    {
                        watcher = new Thread(WatchFile) { IsBackground = true, Name = "RadioFileWatcher" };
                        watcher.Start();
                    }
                }
            }
            remove { lock (fileLock) { stateChanged -= value; } }
        }

        private static void WatchFile()
        {
            while (true)
            {
                Thread.Sleep(200);
                var changed = new List<Radio>();
                lock (fileLock)
                {
                    List<Radio> all;
                    try { all = ReadFile(); }
                    catch (IOException) { continue; }
                    foreach (Radio radio in watched)
                    {
                        Radio now = all.FirstOrDefault(r => r.Name == radio.Name);
                        if (now != null && now.State != radio.State)
                        {
                            radio.State = now.State;
                            changed.Add(radio);
                        }
                    }
                }
                foreach (Radio radio in changed)
                    if (radio.stateChanged != null)
                        radio.stateChanged(radio, null);
            }
        }
    }
}
