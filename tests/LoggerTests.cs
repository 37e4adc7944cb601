/*
 * Checks that a Logger at Warning level writes error and warning lines, each tagged with the
 * calling file and line, to a log file under CommonApplicationData and leaves out info lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using TbtServiceUtilities;
using Xunit;

// The launcher's and the Logger's tests share Trace's process-wide listeners.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TbtControlCenterToastLauncher.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesLinesAtItsLevelToItsFile()
        {
            var log = new Logger(TraceLevel.Warning, "TbtLoggerTest");
            // A fresh id keeps lines from earlier runs in the same file from satisfying the
            // asserts.
            var id = Guid.NewGuid().ToString();
            log.LogErr("error " + id);
            log.LogWarn("warning " + id);
            log.LogInfo("info " + id);
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TbtLoggerTest", "TbtLoggerTest.log");
            // FileShare.ReadWrite lets the file open while the logger may still hold it for
            // writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = reader.ReadToEnd();
                Assert.Matches(@"\d+:\d+:\d+.* \S*LoggerTests.cs line-\d+: Error error " + id, text);
                Assert.Matches(@"LoggerTests.cs line-\d+: Warning warning " + id, text);
                Assert.DoesNotContain("info " + id, text);
            }
        }
    }
}
