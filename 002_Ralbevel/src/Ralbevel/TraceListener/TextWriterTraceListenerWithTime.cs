namespace Ralbevel.TraceListener
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// A text writer trace listener that starts each line with the local time.
    /// </summary>
    public class TextWriterTraceListenerWithTime : TextWriterTraceListener
    {
        public TextWriterTraceListenerWithTime(Stream stream)
            : base(stream)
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
