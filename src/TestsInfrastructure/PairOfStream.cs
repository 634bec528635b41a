/*
 * Lets a test hand one Stream to code that both reads and writes, while the input bytes and the
 * captured output stay in separate streams.
 */
using System;
using System.IO;

namespace Obtario.TestsInfrastructure
{
    /// <summary>
    /// A two-way Stream made of two one-way streams: reads come from the first, writes go to the
    /// second.
    /// </summary>
    public class PairOfStream : Stream
    {
        readonly Stream m_readFrom, m_writeTo;

        public PairOfStream(Stream readFrom, Stream writeTo)
        {
            m_readFrom = readFrom;
            m_writeTo = writeTo;
        }

        /// <summary>
        /// Reads and writes pass straight through with the caller's offset and count, so
        /// end-of-input behaviour is that of the read stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return m_readFrom.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_writeTo.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            m_writeTo.Flush();
        }

        /// <summary>
        /// Closing the pair also closes both inner streams.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                m_readFrom.Close();
                m_writeTo.Close();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return m_readFrom.CanRead; } }
        public override bool CanWrite { get { return m_writeTo.CanWrite; } }
        /// <summary>
        /// Seeking is never supported, whatever the inner streams allow, so Length, Position, Seek
        /// and SetLength all throw NotSupportedException.
        /// </summary>
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
