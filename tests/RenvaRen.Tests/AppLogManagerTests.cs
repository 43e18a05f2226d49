/*
 * Checks that expired monthly log files are deleted and that a new entry goes into the current
 * month's file. It uses the shared AppLogManager, pointed at a fresh work directory.
 */
using System;
using System.IO;
using RenvaRen.Manager;
using Xunit;

namespace RenvaRen.Tests
{
    /// <summary>
    /// The program's log as App sets it up (LOG_OUTPUT_PATH "Log", kept 1 year, output on).
    /// </summary>
    public class AppLogManagerTests
    {
        [Fact]
        public void ExpiredMonthFilesGoAndTheMonthFileIsWritten()
        {
            TestEnvironment.Prepare();
            var dir = TestEnvironment.NewWorkDir();
            var logDir = Path.Combine(dir, "Log");
            Directory.CreateDirectory(logDir);
            // Log files are named app_ plus the year and month, so each offset in months maps to
            // one file.
            string MonthFile(DateTime date) => Path.Combine(logDir, "app_" + date.ToString("yyyyMM") + ".log");
            var now = DateTime.Now;
            foreach (var months in new[] { -36, -14, -13 })
            {
                // The 14- and 13-month files sit on either side of the retention boundary.
                File.WriteAllText(MonthFile(now.AddMonths(months)), "old");
            }
            var manager = AppLogManager.SharedManager();
            // The manager is shared, so it is pointed at this test's directory before any call.
            manager.SetApplicationDir(dir);

            manager.DeleteExpiredLogFile();
            manager.AppendLog("started");

            Assert.False(File.Exists(MonthFile(now.AddMonths(-36))));
            Assert.False(File.Exists(MonthFile(now.AddMonths(-14))));
            Assert.True(File.Exists(MonthFile(now.AddMonths(-13))));
            // The entry is written with a trailing newline into a month file that did not exist
            // before.
            Assert.Equal("started" + Environment.NewLine, File.ReadAllText(MonthFile(now)));
        }
    }
}
