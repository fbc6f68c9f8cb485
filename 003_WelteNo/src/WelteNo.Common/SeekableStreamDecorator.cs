using System.IO;

namespace WelteNo.Common
{
    /// <summary>
    /// A stream that can be read again from any position: a stream that cannot seek is read into memory first.
    /// </summary>
    public class SeekableStreamDecorator : Stream
    {
        private readonly Stream inner;

        /// <summary>
        /// A seekable stream is wrapped as-is at its current position. Any other stream is read to
        /// its end into memory here, so its full content is held in memory and the source is left
        /// exhausted.
        /// </summary>
        public SeekableStreamDecorator(Stream stream)
        {
            if (stream.CanSeek)
            {
                inner = stream;
                return;
            }
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            inner = memory;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        /// <summary>
        /// Always true, since the inner stream is seekable either way.
        /// </summary>
        public override bool CanSeek { get { return true; } }
        /// <summary>
        /// Writing and SetLength throw, and Flush does nothing.
        /// </summary>
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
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
            throw new System.NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException();
        }
    }
}
