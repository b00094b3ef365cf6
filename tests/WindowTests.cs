/*
 * Runs CloseEvleRen and EvleRen_reload under Mono inside a WorkDir, alongside a helper process
 * that opens windows with the given titles and prints each message it receives. Each test first
 * writes the XML or INI settings under C:\Users\Public, or leaves them absent. It then opens the
 * windows, waits for them and runs the program. Finally it checks the exit code, the helper's
 * message lines or the settings file written back. The xUnit collection keeps these tests from
 * running in parallel with others that share the display.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>CloseEvleRen and EvleRen_reload against the stand-in windows of EvleRen and HardButtonUtility.</summary>
    [Collection("X display")]
    public class WindowTests
    {
        static readonly string CloseEvleRen = WorkDir.Exe("CloseEvleRen");
        static readonly string Reload = WorkDir.Exe("EvleRen_reload");
        static readonly string Windows = Path.Combine(WorkDir.Root, "stubs", "native", "out", "winstub");

        /// <summary>
        /// The wait uses the last title, so every window exists before the program starts; flags
        /// such as -top must come first, and an empty titles array would throw.
        /// </summary>
        static Proc OpenWindows(WorkDir dir, params string[] titles)
        {
            var windows = dir.Start(Windows, titles);
            Assert.True(windows.WaitForOutput("open " + titles[titles.Length - 1]), windows.Output);
            return windows;
        }

        [Fact]
        public void CloseEvleRenPostsExitToTheTrayOnceMainDlgIsTopmost()
        {
            var dir = new WorkDir();
            using (var windows = OpenWindows(dir, "-top", "MainDlg", "UPANEL_TRAY_WND"))
            using (var run = dir.Mono(CloseEvleRen))
            {
                // No settings file was written, so the XML read next must be the defaults the
                // program saved: CloseTime 1 and DelayTime 500.
                Assert.Equal(0, run.Exit(20));
                Assert.Contains("UPANEL_TRAY_WND msg=0x8578 wParam=0x0 lParam=0x0", windows.Output);
                string xml = dir.Read(@"C:\Users\Public\CloseEvleRen.xml");
                Assert.Contains("<CloseTime>1</CloseTime>", xml);
                Assert.Contains("<DelayTime>500</DelayTime>", xml);
            }
        }

        [Fact]
        public void CloseEvleRenKeepsScanningWhileMainDlgIsNotTopmost()
        {
            var dir = new WorkDir();
            // Without -top, MainDlg is not topmost, so no message may reach the tray window.
            dir.Write(@"C:\Users\Public\CloseEvleRen.xml", "<CloseEvleRenXml><CloseTime>1</CloseTime><DelayTime>100</DelayTime></CloseEvleRenXml>");
            using (var windows = OpenWindows(dir, "MainDlg", "UPANEL_TRAY_WND"))
            using (var run = dir.Mono(CloseEvleRen))
            {
                // Expects -1000 from Exit rather than 0, and no message line in the window output.
                Assert.Equal(-1000, run.Exit(2));
                Assert.DoesNotContain("msg=", windows.Output);
            }
        }

        [Fact]
        public void CloseEvleRenWithOtherCloseTimeEndsAtOnce()
        {
            var dir = new WorkDir();
            // A CloseTime of 0 makes the program end with code 0 without posting anything, even
            // though MainDlg is topmost.
            dir.Write(@"C:\Users\Public\CloseEvleRen.xml", "<CloseEvleRenXml><CloseTime>0</CloseTime></CloseEvleRenXml>");
            using (var windows = OpenWindows(dir, "-top", "MainDlg", "UPANEL_TRAY_WND"))
            using (var run = dir.Mono(CloseEvleRen))
            {
                Assert.Equal(0, run.Exit(10));
                Assert.DoesNotContain("msg=", windows.Output);
            }
        }

        [Fact]
        public void ReloadFindsBothTrayWindowsAndClosesItself()
        {
            var dir = new WorkDir();
            dir.Write(@"C:\Users\Public\EvleRen_config.ini",
                "[EvleRen_Reload_config]\niRetryMax=100\niDelayTime=200\niStartDelayTime=100\nblShow=False\n");
            using (var windows = OpenWindows(dir, "UPANEL_TRAY_WND", "HARDBUTTON_UTIL_TRAY_WND"))
            using (var run = dir.Mono(Reload))
            {
                Assert.Equal(0, run.Exit(20));
                // Finding both tray windows must end the run without sending either window a
                // message.
                Assert.DoesNotContain("msg=", windows.Output);
            }
        }

        [Fact]
        public void ReloadDoesNotStartAProgramAgainWhileItRuns()
        {
            var dir = new WorkDir();
            dir.Write(@"C:\Users\Public\EvleRen_config.ini",
                "[EvleRen_Reload_config]\niRetryMax=6\niDelayTime=200\niStartDelayTime=100\nblShow=False\n");
            // Where Mono starts C:\Program Files\...: programs that run a while and show no window.
            string[] programs = { "/Program Files/EvleRen/EvleRen.exe", "/Program Files/HardButtonUtility/HardButtonUtility.exe" };
            try
            {
                foreach (string program in programs)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(program));
                    // Each script appends its own path to started.txt and then stays alive, so a
                    // second start would show as a duplicate line.
                    File.WriteAllText(program, "#!/bin/sh\necho \"$0\" >> started.txt\nexec sleep 10\n");
                    Assert.Equal(0, dir.Start("chmod", "+x", program).Exit());
                }
                using (var run = dir.Mono(Reload))
                    Assert.Equal(0, run.Exit(30));
                // Empty lines are dropped and the rest sorted; the result must equal programs
                // exactly, so each program started once even with six retries.
                Assert.Equal(programs, dir.Read("started.txt").Split('\n').Where(l => l != "").OrderBy(l => l));
            }
            finally
            {
                // These directories lie outside the work directory, so they are removed
                // recursively even when an assertion fails.
                foreach (string program in programs)
                    Directory.Delete(Path.GetDirectoryName(program), true);
            }
        }

        [Fact]
        public void ReloadWritesTheDefaultSettings()
        {
            var dir = new WorkDir();
            using (var run = dir.Mono(Reload))
            {
                // blShow is the last key checked, so its presence is taken as the file being
                // written before its other defaults are read.
                Assert.True(WorkDir.WaitFor(() => dir.Read(@"C:\Users\Public\EvleRen_config.ini").Contains("blShow=False")));
                string ini = dir.Read(@"C:\Users\Public\EvleRen_config.ini");
                Assert.Contains("[EvleRen_Reload_config]", ini);
                Assert.Contains("iDelayTime=2000", ini);
                Assert.Contains("iStartDelayTime=10000", ini);
                Assert.Contains("iRetryMax=100", ini);
            }
        }
    }
}
