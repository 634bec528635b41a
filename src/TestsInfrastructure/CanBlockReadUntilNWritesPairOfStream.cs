using System.IO;
using System.Threading;

namespace Obtario.TestsInfrastructure
{
    /// <summary>
    /// A PairOfStream whose next Read can be made to wait until a number of writes have been
    /// made after the call that asked for it, so that another thread can act while it waits.
    /// </summary>
    public class CanBlockReadUntilNWritesPairOfStream : PairOfStream
    {
        readonly object m_lock = new object();
        int m_writeCount;
        int m_blockUntil = -1;

        public CanBlockReadUntilNWritesPairOfStream(Stream readFrom, Stream writeTo)
            : base(readFrom, writeTo)
        {
        }

        public void BlockNextReadUntilWriteCount(int writes)
        {
            lock (m_lock) {
                m_blockUntil = m_writeCount + writes;
            }
        }

        public void Release()
        {
            lock (m_lock) {
                m_blockUntil = -1;
                Monitor.PulseAll(m_lock);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_lock) {
                while (m_blockUntil != -1 && m_writeCount < m_blockUntil) {
                    Monitor.Wait(m_lock);
                }
                m_blockUntil = -1;
            }
            return base.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            lock (m_lock) {
                ++m_writeCount;
                Monitor.PulseAll(m_lock);
            }
        }
    }
}
