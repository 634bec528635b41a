using System;
using System.IO;

namespace Obtario.TestsInfrastructure
{
    /// <summary>
    /// Reads from the given stream, returning at most a set number of bytes per Read.
    /// </summary>
    public class SmallChunkStream : PairOfStream
    {
        readonly int m_max;

        public SmallChunkStream(Stream source, int max)
            : base(source, source)
        {
            m_max = max;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return base.Read(buffer, offset, Math.Min(count, m_max));
        }
    }

    /// <summary>
    /// Reads from the given stream, each Read returning at most the next of the given sizes, in
    /// turn and then again from the first.
    /// </summary>
    public class SmallVaryingChunkStream : PairOfStream
    {
        readonly int[] m_sizes;
        int m_next;

        public SmallVaryingChunkStream(Stream source, int[] sizes)
            : base(source, source)
        {
            m_sizes = sizes;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int max = m_sizes[m_next];
            m_next = (m_next + 1) % m_sizes.Length;
            return base.Read(buffer, offset, Math.Min(count, max));
        }
    }
}
