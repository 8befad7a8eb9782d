using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start's command handling, driven with a short script of commands.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void TraceCommandsShowTheTargetsHostsAndStatistics()
        {
            string dataFolder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
            var output = new StringWriter();
            using (var program = Seldevel.Program.Start(dataFolder, output).Result)
            {
                program.Run("trace 127.0.0.1 1");
                string id = output.ToString().Trim();
                program.Run("trace localhost 1");
                string named = output.ToString().Trim().Split('\n').Last().Trim();
                Thread.Sleep(4000);
                program.Run("hosts " + id);
                program.Run("stats " + id);
                program.Run("stats " + named);
                program.Run($"interval {id} 0");
                program.Run($"alerttest DAA1BAB9-785F-4E71-AA10-87C6AEBF8AB6 {id} 1");
                Thread.Sleep(1000);
                program.Run("nosuchcommand");
                program.Run("pause");
            }
            string[] lines = output.ToString().Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Contains("1 1 localhost", lines);
            Assert.Equal(2, lines.Count(l => l.StartsWith("1 localhost avg=") && !l.Contains("sent=0") && l.EndsWith("lost=0")));
            Assert.Contains("00:00:01", lines);
            Assert.Contains(lines, l => l.StartsWith("tray: test host 1 "));
            Assert.Contains("unknown command: nosuchcommand", lines);
            Assert.Contains("missing argument: pause", lines);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(dataFolder, true);
        }
    }
}
