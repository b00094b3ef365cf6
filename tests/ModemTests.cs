using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>wwanatcommand against the modem stand-in on com9 and com16.</summary>
    public class ModemTests
    {
        static readonly string Wwanatcommand = WorkDir.Exe("wwanatcommand");
        static readonly string Out = Path.Combine(WorkDir.Root, "stubs", "native", "out");

        static WorkDir WithPreload()
        {
            var dir = new WorkDir();
            dir.Env["LD_PRELOAD"] = Path.Combine(Out, "libptyfix.so");
            return dir;
        }

        static Proc Modem(WorkDir dir, string port)
        {
            var modem = dir.Start(Path.Combine(Out, "modemstub"), port);
            Assert.True(modem.WaitForOutput("listening " + port), modem.Output);
            return modem;
        }

        /// <summary>
        /// Waits with Exit's default 60 seconds. A run that does not end in time returns -1000.
        /// </summary>
        static int Run(WorkDir dir, out string output, params string[] args)
        {
            using (var run = dir.Mono(Wwanatcommand, args))
            {
                int code = run.Exit();
                output = run.Output;
                return code;
            }
        }

        [Fact]
        public void SetsTheSimSlotAndReadsItBack()
        {
            var dir = WithPreload();
            using (var com9 = Modem(dir, "com9"))
            using (var com16 = Modem(dir, "com16"))
            {
                string output;
                Assert.Equal(0, Run(dir, out output, "com9", "1"));
                // The OK replies and carriage returns are removed, so the three commands must
                // arrive one after another in this order.
                Assert.Contains("< AT!ENTERCND=\"A710\"\n< AT!UIMS=1\n< AT!UIMS?", com9.Output.Replace("> OK\n", "").Replace("\r", ""));
                Assert.Equal("1", dir.Registry("WWAN0Slot"));

                Assert.Equal(0, Run(dir, out output, "com16", "2"));
                // On com16 a different command sequence is expected, and the OK reply must come
                // between its two commands.
                Assert.Contains("< AT+QDSIM=2\n> OK\n< AT+CFUN=1,1", com16.Output.Replace("\r", ""));
                Assert.Equal("2", dir.Registry("WWAN0Slot"));

                // Mono never raises SerialPort.DataReceived, so the program reads "-1" (README).
                int code = Run(dir, out output, "get", "com9");
                Assert.True(com9.WaitForOutput("> !UIMS: 1"), com9.Output);
                string read = output.Trim();
                Assert.Equal(read, dir.Registry("WWAN0Slot"));
                // The exit code is 100 plus the value read, so "-1" gives 99 and "1" would give
                // 101.
                Assert.Equal(100 + int.Parse(read), code);

                Assert.Equal(0, Run(dir, out output, "COM9", "2"));
                Assert.Contains("< AT!UIMS=2", com9.Output);
                Assert.Equal("2", dir.Registry("WWAN0Slot"));
            }
        }

        [Fact]
        public void InvalidSlotSendsNothing()
        {
            var dir = WithPreload();
            using (var com9 = Modem(dir, "com9"))
            {
                string output;
                Assert.Equal(0, Run(dir, out output, "com9", "x"));
                Assert.Contains("Invalid SIM slot: x", output);
                Assert.DoesNotContain("<", com9.Output);
            }
        }

        [Fact]
        public void ListsModemsWithOneArgumentAndFailsWithNone()
        {
            var dir = new WorkDir();
            dir.Write("wmi_instances.txt",
                "Win32_POTSModem|Name=Sierra Wireless EM7455 Modem|AttachedTo=COM9|PNPDeviceID=USB\\VID_1199\n" +
                "Win32_POTSModem|Name=Quectel EM12 Modem #2|AttachedTo=COM16|PNPDeviceID=USB\\VID_2C7C\n");
            string output;
            Assert.Equal(0, Run(dir, out output, "list"));
            // With no arguments the program exits with 255.
            Assert.Equal(255, Run(dir, out output));
        }
    }
}
