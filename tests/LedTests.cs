using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>CsRfLedCtl with a radio file of the test's own; the IO SDK stand-in records the EC writes.</summary>
    public class LedTests
    {
        const string Ini = @"C:\Users\Public\CsRfLedCtl.ini";
        static readonly string CsRfLedCtl = WorkDir.Exe("CsRfLedCtl");

        static string LastLed(WorkDir dir)
        {
            // Gives the last non-empty write, trimmed, or null when nothing has been written yet.
            return dir.Read("ec_writes.txt").Split('\n').Where(l => l != "").Select(l => l.Trim()).LastOrDefault();
        }

        static void AwaitLed(WorkDir dir, string value)
        {
            // Waits up to the default 20 seconds. On failure the message shows every write
            // recorded.
            Assert.True(WorkDir.WaitFor(() => LastLed(dir) == "page=0x02 index=0xCD value=" + value), dir.Read("ec_writes.txt"));
        }

        [Fact]
        public void WritesTheLedByteAtStartAndOnEveryChange()
        {
            var dir = new WorkDir();
            dir.Write("radios.txt", "Bluetooth On bt0\nWiFi Off wlan0\nMobileBroadband On wwan0\n");
            using (var run = dir.Mono(CsRfLedCtl))
            {
                AwaitLed(dir, "0x33");
                // With no ini present, the program writes one with all three settings False.
                Assert.Equal("[CSRFLEDCTL]\nWWANCLOSEWLAN=False\nWWANCLOSEANDOPENWLAN=False\nLOG=False\n", dir.Read(Ini));
                dir.Write("radios.txt", "Bluetooth Off bt0\nWiFi Off wlan0\nMobileBroadband On wwan0\n");
                AwaitLed(dir, "0x03");
                // A line on standard input ends the program, which must then exit with 0 within 10
                // seconds.
                run.Process.StandardInput.WriteLine();
                Assert.Equal(0, run.Exit(10));
                // LOG=False means no log file may appear.
                Assert.False(File.Exists(dir.File(@"C:\Users\Public\CsRfLedCtl_log.txt")));
            }
        }

        [Fact]
        public void MobileDataSwitchesWifiByTheRules()
        {
            // At start, mobile data that is on turns Wi-Fi off, also when Wi-Fi comes first.
            var start = new WorkDir();
            start.Write(Ini, "[CSRFLEDCTL]\nWWANCLOSEWLAN=True\nWWANCLOSEANDOPENWLAN=False\nLOG=False\n");
            // Wi-Fi is listed before mobile broadband to cover that order at start.
            start.Write("radios.txt", "WiFi On wlan0\nMobileBroadband On wwan0\n");
            using (var run = start.Mono(CsRfLedCtl))
            {
                AwaitLed(start, "0x03");
                Assert.Contains("WiFi Off wlan0", start.Read("radios.txt"));
            }

            var dir = new WorkDir();
            // Both rules and logging are on, so Wi-Fi is closed when mobile data turns on and
            // reopened when it turns off, and the log file is written.
            dir.Write(Ini, "[CSRFLEDCTL]\nWWANCLOSEWLAN=True\nWWANCLOSEANDOPENWLAN=True\nLOG=True\n");
            dir.Write("radios.txt", "Bluetooth On bt0\nWiFi On wlan0\nMobileBroadband Off wwan0\n");
            using (var run = dir.Mono(CsRfLedCtl))
            {
                AwaitLed(dir, "0x3C");
                dir.Write("radios.txt", "Bluetooth On bt0\nWiFi On wlan0\nMobileBroadband On wwan0\n");
                AwaitLed(dir, "0x33");
                Assert.Contains("WiFi Off wlan0", dir.Read("radios.txt"));

                dir.Write("radios.txt", "Bluetooth On bt0\nWiFi Off wlan0\nMobileBroadband Off wwan0\n");
                AwaitLed(dir, "0x3C");
                Assert.Contains("WiFi On wlan0", dir.Read("radios.txt"));
                // The log exists because LOG=True.
                Assert.Contains("blWWANCLOSEWLAN turn off wifi", dir.Read(@"C:\Users\Public\CsRfLedCtl_log.txt"));
            }
        }
    }
}
