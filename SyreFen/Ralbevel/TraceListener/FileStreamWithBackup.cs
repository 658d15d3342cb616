namespace Ralbevel.TraceListener
{
    using System;
    using System.IO;

    /// <summary>
    /// A write-only file stream that, once the file would pass its size limit, moves the file to
    /// a numbered backup (app.log becomes app.1.log, app.1.log becomes app.2.log, ...) and goes on
    /// in a new file, keeping at most the given number of backups.
    /// </summary>
    public class FileStreamWithBackup : Stream
    {
        readonly string path;
        readonly long maxBytes;
        readonly int maxBackups;
        FileStream stream;

        public FileStreamWithBackup(string path, long maxBytes, int maxBackups, FileMode mode)
        {
            this.path = path;
            this.maxBytes = maxBytes;
            this.maxBackups = maxBackups;
            this.stream = new FileStream(path, mode, FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Whether one write may be split between the full file and the new one. When false, a
        /// write that does not fit starts a new file and goes there whole.
        /// </summary>
        public bool CanSplitData { get; set; }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => this.stream.Length;

        public override long Position
        {
            get => this.stream.Position;
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (this.stream.Length + count > this.maxBytes)
            {
                var room = this.maxBytes - this.stream.Length;
                if (this.CanSplitData && room > 0)
                {
                    this.stream.Write(buffer, offset, (int)room);
                    offset += (int)room;
                    count -= (int)room;
                }
                // A write larger than a whole file goes into a fresh file whole.
                else if (this.stream.Length == 0)
                    break;
                this.Roll();
            }
            this.stream.Write(buffer, offset, count);
        }

        public override void Flush() => this.stream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) this.stream.Dispose();
            base.Dispose(disposing);
        }

        void Roll()
        {
            this.stream.Dispose();
            File.Delete(this.BackupPath(this.maxBackups));
            for (var n = this.maxBackups - 1; n >= 0; n--)
                if (File.Exists(this.BackupPath(n)))
                    File.Move(this.BackupPath(n), this.BackupPath(n + 1));
            this.stream = new FileStream(this.path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        /// <summary>
        /// Backup 0 is the file itself.
        /// </summary>
        string BackupPath(int n)
        {
            return n == 0 ? this.path : Path.ChangeExtension(this.path, n + Path.GetExtension(this.path));
        }
    }
}
