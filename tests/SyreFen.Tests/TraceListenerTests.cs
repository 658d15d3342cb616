/*
 * Sends trace output through TextWriterTraceListenerWithTime into a FileStreamWithBackup and
 * checks the files left on disk; each test uses a random temp folder that finally deletes. When
 * the current file cannot take a write, its contents move to backup .1, older backups shift up,
 * and any past the maximum is dropped. CanSplitData decides whether a write goes whole to the new
 * file or first fills the old one.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Ralbevel.TraceListener;
using Xunit;

namespace SyreFen.Tests
{
    public class TraceListenerTests
    {
        [Fact]
        public void TraceSource_WritesTimedLinesAndKeepsLongEntriesWholeAtRollOver()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "App.log");
                var source = new TraceSource("App", SourceLevels.All);
                // A 1200-byte limit with up to 10 backups; CanSplitData false keeps each entry in
                // one file.
                var stream = new FileStreamWithBackup(file, 1200, 10, FileMode.Append) { CanSplitData = false };
                var listener = new TextWriterTraceListenerWithTime(stream);
                source.Listeners.Add(listener);
                // With Trace.AutoFlush set, TraceSource flushes its listeners after each event, so
                // each entry reaches the stream before the next is traced.
                Trace.AutoFlush = true;

                source.TraceEvent(TraceEventType.Information, 0, "hello");
                // An entry of about 1180 bytes, more than a default writer's 1024 characters, that
                // does not fit beside the first in 1200 bytes: it goes whole to the next file.
                source.TraceEvent(TraceEventType.Information, 0, new string('x', 1134));
                listener.Close();

                // Each line must start with the date, then the time with milliseconds, then a
                // space.
                string time = @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} ";
                // The short first entry was moved to App.1.log when the long one did not fit
                // beside it, leaving App.log with only the long entry.
                Assert.Matches(time + @"App Information: 0 : hello\r?\n$", File.ReadAllText(Path.Combine(dir, "App.1.log")));
                Assert.Matches(time + @"App Information: 0 : x{1134}\r?\n$", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileStreamWithBackup_RollsToNumberedBackupsKeepingAtMostMax()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "app.log");
                string Read(string name) => File.ReadAllText(Path.Combine(dir, name));
                // Passing text.Length as the byte count is right only because ASCII gives one byte
                // per character.
                void Write(Stream s, string text) => s.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);

                // Unsplit: a write that does not fit starts a new file whole.
                using (var stream = new FileStreamWithBackup(file, 10, 2, FileMode.Append))
                {
                    // With a limit of 10, each 6-byte write cannot join a file already holding 6,
                    // so every write after the first rolls. After dddddd: app.log holds dddddd, .1
                    // cccccc, .2 bbbbbb, and aaaaaa has been dropped past the maximum of two.
                    foreach (var text in new[] { "aaaaaa", "bbbbbb", "cccccc", "dddddd" })
                        Write(stream, text);
                }
                Assert.Equal("dddddd", Read("app.log"));
                Assert.Equal("cccccc", Read("app.1.log"));
                Assert.Equal("bbbbbb", Read("app.2.log"));
                Assert.False(File.Exists(Path.Combine(dir, "app.3.log")));

                // Split: the full file is filled up first and the rest goes to the new one.
                using (var stream = new FileStreamWithBackup(file, 10, 2, FileMode.Append) { CanSplitData = true })
                {
                    // app.log holds dddddd, so 4 bytes are free: eeee fills it to 10, that file
                    // rolls to .1 (cccccc moves to .2, bbbbbb is dropped), and the remaining ee
                    // starts the new app.log.
                    Write(stream, "eeeeee");
                }
                Assert.Equal("ee", Read("app.log"));
                Assert.Equal("ddddddeeee", Read("app.1.log"));
                Assert.Equal("cccccc", Read("app.2.log"));
                // Three files in all means the roll made no third backup.
                Assert.Equal(3, Directory.GetFiles(dir).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
