using System.IO;

namespace WelteNo.Common
{
    /// <summary>
    /// A stream that hands everything on to another stream but leaves it open when it is closed or disposed, so that
    /// a reader or an upload may dispose it while the caller still uses the stream.
    /// </summary>
    public class NoCloseStreamDecorator : Stream
    {
        private readonly Stream inner;

        public NoCloseStreamDecorator(Stream stream)
        {
            inner = stream;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// Flushes, and leaves the stream open.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Flush();
        }
    }
}
