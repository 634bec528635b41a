/*
 * Keeps a packet's headers as an ordered list of id/value pairs, checking each value's .NET type
 * against the kind held in the id's top two bits before adding it. The typed getters find the
 * first header with an id and cast its stored value. Internal indexing, removal and insertion let
 * packet code rearrange headers in place. A static helper turns a DateTime into the ASCII text of
 * the Time header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Obtario.Obex.Pdus;

namespace Obtario.Obex
{
    /// <summary>
    /// The headers of a packet, in order. Each value is held by its id's kind: a string for
    /// Unicode, a byte array for byte sequence, a byte for one byte and an int for four bytes.
    /// </summary>
    public class ObexHeaderCollection : IEnumerable<KeyValuePair<ObexHeaderId, object>>
    {
        /// <summary>
        /// The kinds are the id's top two bits: for example Type, 0x42 &amp; 0xC0 = 0x40, is a byte
        /// sequence.
        /// </summary>
        internal const int KindUnicode = 0x00, KindByteSeq = 0x40, KindOneByte = 0x80, KindFourByte = 0xC0;

        readonly List<KeyValuePair<ObexHeaderId, object>> m_list = new List<KeyValuePair<ObexHeaderId, object>>();

        internal static int Kind(ObexHeaderId id)
        {
            return (byte)id & 0xC0;
        }

        public int Count { get { return m_list.Count; } }

        /// <summary>
        /// Adds text: as itself to a Unicode header, or as null-terminated ASCII to a byte
        /// sequence header (such as Type).
        /// </summary>
        public void Add(ObexHeaderId id, string value)
        {
            if (Kind(id) == KindByteSeq) {
                // A trailing zero is appended before encoding, so "text/x" becomes seven bytes.
                Add(id, Encoding.ASCII.GetBytes(value + "\0"));
            } else {
                CheckKind(id, KindUnicode);
                m_list.Add(new KeyValuePair<ObexHeaderId, object>(id, value));
            }
        }

        public void Add(ObexHeaderId id, byte[] value)
        {
            CheckKind(id, KindByteSeq);
            m_list.Add(new KeyValuePair<ObexHeaderId, object>(id, value));
        }

        public void Add(ObexHeaderId id, int value)
        {
            if (Kind(id) == KindOneByte) {
                // One-byte ids keep only the int's low byte, so 0x1FF is stored as 0xFF. The boxed
                // value is then a byte, so it must be read back with GetOneByte.
                m_list.Add(new KeyValuePair<ObexHeaderId, object>(id, (byte)value));
            } else {
                CheckKind(id, KindFourByte);
                m_list.Add(new KeyValuePair<ObexHeaderId, object>(id, value));
            }
        }

        static void CheckKind(ObexHeaderId id, int kind)
        {
            if (Kind(id) != kind) {
                throw new ArgumentException("Header value does not suit the header id's kind.");
            }
        }

        public bool Contains(ObexHeaderId id)
        {
            return IndexOf(id) != -1;
        }

        public string GetString(ObexHeaderId id)
        {
            // Each getter casts the boxed value, so reading a header through the wrong getter
            // throws InvalidCastException.
            return (string)Get(id);
        }

        public byte[] GetByteSeq(ObexHeaderId id)
        {
            return (byte[])Get(id);
        }

        public byte GetOneByte(ObexHeaderId id)
        {
            return (byte)Get(id);
        }

        public int GetFourByte(ObexHeaderId id)
        {
            return (int)Get(id);
        }

        /// <summary>
        /// Returns only the first header with the id; later duplicates are reached only through the
        /// enumerator or the indexer. A missing id throws KeyNotFoundException, so check optional
        /// headers with Contains first.
        /// </summary>
        object Get(ObexHeaderId id)
        {
            int i = IndexOf(id);
            if (i == -1) {
                throw new KeyNotFoundException("No header with id 0x" + ((byte)id).ToString("X2") + ".");
            }
            return m_list[i].Value;
        }

        internal int IndexOf(ObexHeaderId id)
        {
            return m_list.FindIndex(h => h.Key == id);
        }

        internal KeyValuePair<ObexHeaderId, object> this[int index]
        {
            get { return m_list[index]; }
        }

        internal void RemoveAt(int index)
        {
            m_list.RemoveAt(index);
        }

        /// <summary>
        /// Unlike Add, this skips the kind check and always stores the value as an int, whatever
        /// the id's kind.
        /// </summary>
        internal void Insert(int index, ObexHeaderId id, int value)
        {
            m_list.Insert(index, new KeyValuePair<ObexHeaderId, object>(id, value));
        }

        public IEnumerator<KeyValuePair<ObexHeaderId, object>> GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class ObexHeaderConverter
    {
        /// <summary>
        /// The Time header's value: ISO 8601 as "yyyyMMddTHHmmss" in ASCII, with a "Z" for UTC.
        /// </summary>
        public static byte[] DateTimeAsIso8601ByteSeq(DateTime time)
        {
            // The quoted 'T' stays literal, and the invariant culture keeps the digits and
            // calendar fixed. Local and Unspecified times get no "Z".
            string text = time.ToString("yyyyMMdd'T'HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            if (time.Kind == DateTimeKind.Utc) {
                text += "Z";
            }
            return Encoding.ASCII.GetBytes(text);
        }
    }
}
