/*
 * Tests CustomTraceSource.LoadConfig, which builds listeners from a registry area. Configure
 * writes one FileLog listener entry under Tracing\<area> and returns that path. The tests then
 * check which trace levels reach the log file, and which configurations produce no listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.VisualBasic.Logging;
using Omron.Alranor.Modules.Tracing;
using Xunit;

namespace Tools.Tests
{
    public class TracingTests
    {
        /// <summary>
        /// The key tree is deleted first so that values left from an earlier run cannot leak in.
        /// All values are stored as strings, and initializeData reuses the area name.
        /// </summary>
        static string Configure(string area, string enable, string level)
        {
            string path = @"Tracing\" + area;
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path + @"\listeners\FileLog"))
            {
                key.SetValue("enable", enable);
                key.SetValue("assembly", "Omron.Alranor.Modules.Tracing");
                key.SetValue("type", "Omron.Alranor.Modules.Tracing.CustomFileLogTraceListener");
                key.SetValue("initializeData", area);
                key.SetValue("sourceLevel", level);
            }
            return path;
        }

        [Fact]
        public void FileLogListenerFromTheRegistryWritesFilteredLines()
        {
            var source = new CustomTraceSource("TracingTestSource");
            source.LoadConfig(Configure("TracingTest", "True", "Warning"));
            // Exactly one listener is expected from the single FileLog entry. The cast gives
            // access to FullLogFileName.
            var listener = (FileLogTraceListener)source.Listeners.Cast<TraceListener>().Single();
            // A fresh marker filters out lines that earlier runs left in the same log file.
            string marker = Guid.NewGuid().ToString("N");
            source.TraceError("error " + marker);
            source.TraceWarning("warning " + marker);
            source.TraceInformation("information " + marker);
            // Closing flushes buffered lines so the file can be read.
            listener.Close();
            string[] lines = File.ReadAllLines(listener.FullLogFileName).Where(l => l.Contains(marker)).ToArray();
            // At Warning level, the error and warning lines pass and the information line is
            // dropped, giving 2 lines.
            Assert.Equal(2, lines.Length);
            // A timestamp ending in three millisecond digits must come before a tab and then the
            // message.
            Assert.Matches(@"\.\d{3}\t.*error " + marker, lines[0]);
            Assert.Contains("warning " + marker, lines[1]);
        }

        [Fact]
        public void DisabledMissingOrMalformedConfigurationLoadsNoListener()
        {
            var source = new CustomTraceSource("TracingTestDisabled");
            source.LoadConfig(Configure("TracingTestDisabled", "False", "Verbose"));
            Assert.Empty(source.Listeners);
            // An area with no registry key leaves the source with no listeners instead of
            // throwing.
            source.LoadConfig(@"Tracing\NoSuchArea");
            Assert.Empty(source.Listeners);
            // A non-Boolean enable value such as "yes" is expected to raise FormatException rather
            // than count as disabled.
            Assert.Throws<FormatException>(() => source.LoadConfig(Configure("TracingTestBad", "yes", "Verbose")));
        }
    }
}
