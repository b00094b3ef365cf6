using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// csrfctl with Bluetooth, Wi-Fi and two mobile broadband radios, two Sierra Wireless modems in
    /// WMI, and a network interface named like each modem (a network namespace of the run's own).
    /// </summary>
    public class CsrfctlTests
    {
        const string Caption = "Sierra Wireless EM7455 Qualcomm Snapdragon X7 LTE-A Modem";
        const string Sierra = "Win32_PnPEntity|PNPClass=Net|Manufacturer=Sierra Wireless Incorporated|Caption=" + Caption;

        static WorkDir Device(bool evleRenKey = true)
        {
            var dir = new WorkDir(evleRenKey);
            dir.Write("radios.txt", "Bluetooth On bt0\nWiFi Off wlan0\nMobileBroadband On wwan0\nMobileBroadband Off wwan1\n");
            // The second instance differs only by a trailing " #2" on its caption; both share the
            // PNP class and maker fields.
            dir.Write("wmi_instances.txt", Sierra + "\n" + Sierra + " #2\n");
            // Read by the shell command in Csrfctl; each name becomes a tun interface, so the
            // namespace holds one network interface per listed name.
            dir.Env["TUNS"] = "wwan0 wwan1";
            return dir;
        }

        static string Csrfctl(WorkDir dir, params string[] args)
        {
            // If any tun cannot be created the shell exits 1 before Mono starts, which fails the
            // exit-code check. Under sh -c the first argument after the command string becomes $0
            // and the rest become $@. Here that makes $0 the csrfctl executable and $@ the test's
            // arguments.
            string command = "for t in $TUNS; do ip tuntap add $t mode tun || exit 1; done; exec mono \"$0\" \"$@\"";
            // unshare -n gives the run a new network namespace, so the tun interfaces exist only
            // for this run.
            using (var run = dir.Start("unshare", new[] { "-n", "sh", "-c", command, WorkDir.Exe("csrfctl") }.Concat(args).ToArray()))
            {
                // Exit gives -1000 when the run takes longer than 120 seconds, so a hang fails
                // here too.
                Assert.Equal(0, run.Exit(120));
                Assert.Contains("finished", run.Output);
                return run.Output;
            }
        }

        /// <summary>
        /// Compares with \n line ends only, whatever line ends the file holds.
        /// </summary>
        static string Radios(WorkDir dir) { return dir.Read("radios.txt").Replace("\r", ""); }

        [Fact]
        public void NowStoresAndPrintsTheRadioStates()
        {
            var dir = Device();
            string output = Csrfctl(dir, "now");
            Assert.Contains("Bluetooth is ON\nWiFi is OFF\nWWAN:", output.Replace("\r", ""));
            Assert.Equal("1", dir.Registry("btStatus"));
            Assert.Equal("0", dir.Registry("wifiStatus"));
            Assert.Equal("1", dir.Registry("Cellular"));
            Assert.Equal("1", dir.Registry("Cellular 2"));
            // Two mobile broadband radios and two matching WMI modems give a count of 2.
            Assert.Equal("2", dir.Registry("WWAN_COUNT"));
        }

        [Fact]
        public void NowWithoutTheEvleRenKeyLogsTheErrorAndStillPrints()
        {
            var dir = Device(evleRenKey: false);
            string output = Csrfctl(dir, "now");
            Assert.Contains("find out BT, registry error", output);
            // bt0 is On in radios.txt, yet the test expects OFF to be printed when the key is
            // missing.
            Assert.Contains("Bluetooth is OFF", output);
        }

        [Fact]
        public void BtAndWifiSwitchTheirRadio()
        {
            var dir = Device();
            Assert.Contains("Bluetooth is OFF", Csrfctl(dir, "bt", "off"));
            Assert.Equal("0", dir.Registry("btStatus"));
            Assert.Contains("WiFi is ON", Csrfctl(dir, "wifi", "on"));
            Assert.Equal("1", dir.Registry("wifiStatus"));
            // The second run starts from the file the first rewrote, so both switches show
            // together. Lines keep file order as "Kind State Name".
            Assert.Equal("Bluetooth Off bt0\nWiFi On wlan0\nMobileBroadband On wwan0\nMobileBroadband Off wwan1\n", Radios(dir));
        }

        [Fact]
        public void WwanSlotStoresTheFlagAndAppliesEverySlot()
        {
            var dir = Device();
            // A third modem, from another maker, has no stored flag and is left as it is.
            dir.Write("radios.txt", "MobileBroadband On wwan0\nMobileBroadband On wwan1\nMobileBroadband On wwan2\n");
            // Slots count from 0, so slot 1 is stored as "Cellular 2" and switches wwan1, the
            // second radio.
            string output = Csrfctl(dir, "wwan", "1", "off");
            Assert.Contains("setWWANsetting set Cellular 2 0", output);
            Assert.Equal("MobileBroadband On wwan0\nMobileBroadband Off wwan1\nMobileBroadband On wwan2\n", Radios(dir));
            // The final status keeps the stored flag and prints it.
            Assert.Equal("0", dir.Registry("Cellular 2"));
            // Slot 0 is untouched and still prints as ON.
            Assert.Contains("Cellular is ON", output);
            Assert.Contains("Cellular 2 is OFF", output);
        }

        [Fact]
        public void WwanStatusListsTheModemsAndSwitchesNothing()
        {
            var dir = Device();
            string output = Csrfctl(dir, "wwan", "status");
            Assert.Contains("wwan0MBN_READY_STATE_INITIALIZED", output);
            Assert.Contains("wwan1MBN_READY_STATE_OFF", output);
            Assert.Contains("MobileBroadband On wwan0\nMobileBroadband Off wwan1\n", Radios(dir));
        }

        [Fact]
        public void WwanGetStoresTheModemTableAndStates()
        {
            var dir = Device();
            Csrfctl(dir, "wwan", "getall");
            Assert.Equal("wwan0", dir.Registry("WWAN0"));
            Assert.Equal("wwan1", dir.Registry("WWAN1"));
            // getall stores the interface table as WWAN0/WWAN1 and a state value keyed by each
            // interface name.
            Assert.Equal("1", dir.Registry("wwan0"));

            dir = Device();
            Assert.DoesNotContain("Exception", Csrfctl(dir, "wwan", "get1"));
            Assert.Equal("1", dir.Registry("wwan0"));

            dir = Device();
            Assert.DoesNotContain("Exception", Csrfctl(dir, "wwan", "get2"));
            // For get2 the stored state is the text "Off", while get1 stores "1" for wwan0.
            Assert.Equal("Off", dir.Registry("wwan1"));

            // Rows keep interface order when only the first modem has a network interface.
            dir = Device();
            dir.Env["TUNS"] = "wwan0";
            Csrfctl(dir, "wwan", "get1");
            Assert.Equal("wwan0", dir.Registry("WWAN0"));
            Assert.Equal("1", dir.Registry("wwan0"));
        }

        [Fact]
        public void WwanSetSwitchesTheFirstOrSecondModem()
        {
            var dir = Device();
            Assert.Contains("set off reqID: 1", Csrfctl(dir, "wwan", "set1", "off"));
            // set1 switched wwan0, the first modem, off; wwan1 was already off.
            Assert.Contains("MobileBroadband Off wwan0\nMobileBroadband Off wwan1\n", Radios(dir));
            Assert.Equal("wwan0", dir.Registry("WWAN0"));

            Assert.Contains("set on reqID: 1", Csrfctl(dir, "wwan", "set2", "on"));
            Assert.Contains("MobileBroadband Off wwan0\nMobileBroadband On wwan1\n", Radios(dir));
        }

        [Fact]
        public void NoArgumentsPrintsTheUsage()
        {
            var dir = Device();
            // With no arguments the program still exits 0 and prints finished, as Csrfctl
            // requires.
            Assert.Contains("csrfctl.exe wwan status: scan WWAN status from OS", Csrfctl(dir));
            // A wwan command that is not complete switches nothing.
            Assert.Contains("csrfctl.exe wwan status: scan WWAN status from OS", Csrfctl(dir, "wwan", "1"));
            // The radio file is as Device wrote it, so the incomplete "wwan 1" switched nothing.
            Assert.Contains("MobileBroadband On wwan0\nMobileBroadband Off wwan1\n", Radios(dir));
        }
    }
}
