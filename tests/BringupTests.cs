/*
 * Runs the built bringup program under Mono in a fresh WorkDir and checks which programs it
 * starts, through the files those programs write and the list and log files bringup leaves.
 * Windows paths such as C:\Users\Public\bringup.xml are, on this Unix run, plain file names inside
 * the work folder, because backslash is not a path separator there. The class joins the "X
 * display" collection, so its tests run one at a time with the other window tests.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    [Collection("X display")]
    public class BringupTests
    {
        static readonly string Bringup = WorkDir.Exe("bringup");

        [Fact]
        public void StartsTheListedProgramsAndLogsTheMissingOne()
        {
            var dir = new WorkDir();
            // The missing program sits between two valid entries, so the test also shows that a
            // missing entry does not stop the ones after it. &gt;&gt; is the escaped >> that makes
            // sh append.
            dir.Write(@"C:\Users\Public\bringup.xml",
                "<infos><infos_list>" +
                "<info><appName>/bin/sh</appName><appArgument>-c \"echo run &gt;&gt; first.txt\"</appArgument></info>" +
                "<info><appName>/nowhere/missing.exe</appName></info>" +
                "<info><appName>/bin/sh</appName><appArgument>-c \"echo run &gt;&gt; second.txt\"</appArgument></info>" +
                "</infos_list><DebugKey>true</DebugKey></infos>");
            using (var run = dir.Mono(Bringup))
            {
                Assert.Equal(0, run.Exit());
                // The started programs can finish after bringup exits, so the files are polled.
                // The output collected so far is the message shown on failure.
                Assert.True(WorkDir.WaitFor(() => dir.Read("first.txt") != "" && dir.Read("second.txt") != ""), run.Output);
                string log = dir.Read(@"C:\Users\Public\bringup_log.txt");
                // Exactly two start lines: the missing program is logged as not found, never as
                // started.
                Assert.Equal(2, log.Split('\n').Count(l => l.Contains("start process: /bin/sh")));
                Assert.Contains("/nowhere/missing.exe not found", log);
            }
        }

        [Fact]
        public void WritesTheDefaultListWhenThereIsNone()
        {
            var dir = new WorkDir();
            using (var run = dir.Mono(Bringup))
            {
                Assert.Equal(0, run.Exit());
                string xml = dir.Read(@"C:\Users\Public\bringup.xml");
                Assert.Contains(@"C:\Program Files\HardButtonUtility\COM2_Setter.exe", xml);
                Assert.Contains("<DebugKey>false</DebugKey>", xml);
            }
        }

        [Fact]
        public void StartsEachProgramGivenAsArgumentOnce()
        {
            var dir = new WorkDir();
            foreach (var name in new[] { "one", "two" })
            {
                // Each script appends one line per run, so a second start would leave "run\n"
                // twice in its file.
                dir.Write(name + ".sh", "#!/bin/sh\necho run >> " + dir.File(name + ".txt") + "\n");
                dir.Start("chmod", "+x", dir.File(name + ".sh")).Exit();
            }
            using (var run = dir.Mono(Bringup, dir.File("one.sh"), dir.File("two.sh")))
            {
                Assert.Equal(0, run.Exit());
                Assert.True(WorkDir.WaitFor(() => dir.Read("one.txt") != "" && dir.Read("two.txt") != ""), run.Output);
                // This pause after both files appear gives a second start time to append before
                // the exact-content checks below.
                System.Threading.Thread.Sleep(500);
                Assert.Equal("run\n", dir.Read("one.txt"));
                Assert.Equal("run\n", dir.Read("two.txt"));
            }
        }
    }
}
