namespace Ralbevel.TraceListener
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A text writer trace listener that starts each line with the local time.
    /// </summary>
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        /// <summary>
        /// Characters an entry may have and still reach the stream in one write when it is flushed,
        /// so that a stream which must not split data (FileStreamWithBackup) keeps it whole.
        /// </summary>
        const int EntryBufferSize = 64 * 1024;

        public TextWriterTraceListenerWithTime(Stream stream)
            : base(new StreamWriter(stream, new UTF8Encoding(false), EntryBufferSize))
        {
        }

        /// <summary>
        /// Called at the start of every line, before the indentation.
        /// </summary>
        protected override void WriteIndent()
        {
            this.Writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff "));
            base.WriteIndent();
        }
    }
}
