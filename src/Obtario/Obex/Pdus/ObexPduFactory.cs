/*
 * Builds outgoing OBEX packets into one shared send buffer and parses received packets into header
 * collections. On the send side, CreateRequest and CreateResponse both go through Create. Create
 * writes the code byte, any Connect bytes, as many headers as fit and then body bytes read from a
 * stream, and removes each header it writes from the caller's collection, so a caller can call
 * again to send the rest. The buffer's size comes from the Mtu when one is set, otherwise from the
 * peer's MRU. ParseResponseToConnect updates that MRU, so the next packet is built at the new
 * size. On the receive side, Parse checks the length field, stores any fixed bytes as a
 * ProxyPreHeadersBytes header, then reads headers one at a time until the packet's end.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Obtario.Obex.Pdus
{
    /// <summary>
    /// Builds packets to send and parses received ones. A packet is its opcode or response
    /// byte, a two-byte big-endian length counting the whole packet, any fixed bytes its code
    /// has (Connect, SetPath), then headers.
    /// </summary>
    public class ObexPduFactory
    {
        /// <summary>
        /// The code byte plus the two-byte length field; the same three bytes are also the
        /// id-and-length prefix of the Body header written in Create.
        /// </summary>
        const int PduHeaderLength = 3;
        /// <summary>
        /// The peer's MRU until ParseResponseToConnect reads the real one.
        /// </summary>
        const int DefaultPeerMru = 255;
        const byte ObexVersion = 0x10;

        internal int m_mruLocal;
        internal int m_mruPeer = DefaultPeerMru;
        /// <summary>
        /// Zero means unset, and MaxSendPduLength then falls back to the peer's MRU.
        /// </summary>
        int m_mtu;
        /// <summary>
        /// Shared by every packet this instance creates.
        /// </summary>
        byte[] m_sendBuffer;

        /// <param name="localMru">The largest packet this side receives, told to the peer at
        /// Connect.</param>
        public ObexPduFactory(int localMru)
        {
            CheckMru(localMru);
            m_mruLocal = localMru;
        }

        /// <summary>
        /// The length field is two bytes, so sizes must lie in 1..65535.
        /// </summary>
        public void CheckMru(int value)
        {
            if (value <= 0 || value > UInt16.MaxValue) {
                throw new ArgumentException("Illegal Maximum packet size value, being zero, negative, or greater than 65535.");
            }
        }

        public int LocalMru
        {
            get { return m_mruLocal; }
            set { CheckMru(value); m_mruLocal = value; }
        }

        public int PeerMru
        {
            get { return m_mruPeer; }
            set { CheckMru(value); m_mruPeer = value; }
        }

        /// <summary>
        /// When set, packets are sized by this rather than by the peer's MRU.
        /// </summary>
        public int Mtu
        {
            get { return m_mtu; }
            set { CheckMru(value); m_mtu = value; }
        }

        /// <summary>
        /// Packet size goes back to following the peer's MRU.
        /// </summary>
        public void ClearMtu()
        {
            m_mtu = 0;
        }

        public int MaxSendPduLength
        {
            // For example, with Mtu cleared and no Connect response parsed yet, packets are at
            // most 255 bytes.
            get { return m_mtu != 0 ? m_mtu : m_mruPeer; }
        }

        /// <summary>
        /// The one send buffer, made anew only when the packet size changes.
        /// </summary>
        public byte[] GetSendBuffer()
        {
            // The same array is handed out each time, so a later Create overwrites the bytes of an
            // ObexCreatedPdu returned earlier unless the size changed in between.
            if (m_sendBuffer == null || m_sendBuffer.Length != MaxSendPduLength) {
                m_sendBuffer = new byte[MaxSendPduLength];
            }
            return m_sendBuffer;
        }

        /// <summary>
        /// Connect's fixed bytes: version, flags and the local MRU.
        /// </summary>
        public byte[] MakeConnectBytes()
        {
            // The MRU goes big-endian, so 1024 gives 0x04, 0x00.
            return new byte[] { ObexVersion, 0, (byte)(m_mruLocal >> 8), (byte)m_mruLocal };
        }

        //--------------------------------------------------------------
        public void ClearFinalBit(ref byte code)
        {
            // unchecked is needed because ~ turns the byte into a negative int before the cast
            // back.
            code &= unchecked((byte)~(byte)ObexOpcode.FinalBitMask);
        }

        static bool IsFinal(byte code)
        {
            return (code & (byte)ObexOpcode.FinalBitMask) != 0;
        }

        /// <summary>
        /// Only Put and Get may be sent without the final bit.
        /// </summary>
        public void CheckRequestCode(byte[] pdu)
        {
            byte code = pdu[0];
            // This passes when the final bit is set, when the code is PutNonFinal, or when it is
            // Get with its final bit cleared; any other non-final code throws.
            if (!IsFinal(code) && code != (byte)ObexOpcode.PutNonFinal
                    && code != ((byte)ObexOpcode.GetFinal & ~(byte)ObexOpcode.FinalBitMask)) {
                throw new ProtocolViolationException("Given request Opcode must have Final bit set.");
            }
        }

        public void CheckResponseCode(byte[] pdu)
        {
            if (!IsFinal(pdu[0])) {
                throw new ProtocolViolationException("Response Code must have Final bit set.");
            }
        }

        //--------------------------------------------------------------
        public ObexCreatedPdu CreateRequest(ObexOpcode opcode)
        {
            return CreateRequest(opcode, null, null);
        }

        public ObexCreatedPdu CreateRequest(ObexOpcode opcode, ObexHeaderCollection headers)
        {
            return CreateRequest(opcode, headers, null);
        }

        /// <summary>
        /// Takes from the headers those that fit, in order, and removes them from the
        /// collection; then, once all headers are in, as much of the body stream as fits. With
        /// headers left over or a body from a stream, the request goes without the final bit.
        /// </summary>
        public ObexCreatedPdu CreateRequest(ObexOpcode opcode, ObexHeaderCollection headers, Stream bodySource)
        {
            byte[] buf = GetSendBuffer();
            int bodyLength;
            // Only Connect gets the four fixed bytes.
            int length = Create((byte)opcode, opcode == ObexOpcode.Connect, headers, bodySource, out bodyLength);
            // A body stream makes the request non-final even when the stream ran dry in this call,
            // so the last packet must be created with a null stream to get the final bit.
            if ((headers != null && headers.Count != 0) || bodySource != null) {
                ClearFinalBit(ref buf[0]);
            }
            // Opcodes other than Put or Get throw here when headers were left over, for example a
            // Connect whose headers did not fit.
            CheckRequestCode(buf);
            return new ObexCreatedPdu(buf, length, bodyLength);
        }

        public ObexCreatedPdu CreateResponse(ObexResponseCode code, ObexHeaderCollection headers, Stream bodySource)
        {
            return CreateResponse(false, code, headers, bodySource);
        }

        /// <summary>
        /// As CreateRequest, but the response keeps its final bit.
        /// </summary>
        public ObexCreatedPdu CreateResponse(bool toConnect, ObexResponseCode code,
            ObexHeaderCollection headers, Stream bodySource)
        {
            // The code is checked before anything is written, so a response code without its final
            // bit throws without touching the buffer.
            CheckResponseCode(new byte[] { (byte)code });
            int bodyLength;
            int length = Create((byte)code, toConnect, headers, bodySource, out bodyLength);
            return new ObexCreatedPdu(GetSendBuffer(), length, bodyLength);
        }

        int Create(byte code, bool withConnectBytes, ObexHeaderCollection headers, Stream bodySource, out int bodyLength)
        {
            byte[] buf = GetSendBuffer();
            int max = buf.Length;
            buf[0] = code;
            // The first three bytes are left for the code and length, and the length is filled in
            // last.
            int pos = PduHeaderLength;
            if (withConnectBytes) {
                pos = WriteBytes(MakeConnectBytes(), buf, pos);
            }
            if (headers != null) {
                // These raw bytes go straight after the packet prefix, before any header, and are
                // removed so they are not also encoded as a header.
                int pre = headers.IndexOf(ObexHeaderId.ProxyPreHeadersBytes);
                if (pre != -1) {
                    pos = WriteBytes((byte[])headers[pre].Value, buf, pos);
                    headers.RemoveAt(pre);
                }
                // If the first header cannot fit even in an empty packet it can never be sent, so
                // this throws; a later header that does not fit just ends this packet and stays in
                // the collection.
                bool first = true;
                while (headers.Count != 0) {
                    var header = headers[0];
                    int len = EncodedLength(header.Key, header.Value);
                    if (pos + len > max) {
                        if (first) {
                            throw TooLong();
                        }
                        break;
                    }
                    pos = WriteHeader(header.Key, header.Value, buf, pos);
                    headers.RemoveAt(0);
                    first = false;
                }
            }
            bodyLength = 0;
            // Body bytes are only added once every header has gone out.
            if (bodySource != null && (headers == null || headers.Count == 0)) {
                // This keeps three bytes for the Body header's id and length. For example, max 255
                // and pos 20 give room 232, with the header at 20 and data at 23 through 254.
                int room = max - pos - PduHeaderLength;
                // Read may return fewer bytes than asked, so this loops until the room is full or
                // the stream returns 0.
                while (room > bodyLength) {
                    int n = bodySource.Read(buf, pos + PduHeaderLength + bodyLength, room - bodyLength);
                    if (n == 0) {
                        break;
                    }
                    bodyLength += n;
                }
                // With no bytes read, no empty Body header is written.
                if (bodyLength != 0) {
                    WriteIdAndLength(ObexHeaderId.Body, PduHeaderLength + bodyLength, buf, pos);
                    pos += PduHeaderLength + bodyLength;
                }
            }
            // The length counts the whole packet, prefix included, big-endian.
            buf[1] = (byte)(pos >> 8);
            buf[2] = (byte)pos;
            return pos;
        }

        static ObexCreateTooLongException TooLong()
        {
            return new ObexCreateTooLongException("Overrun buffer in creating PDU.");
        }

        /// <summary>
        /// Throws rather than writing past the end; Create's fit check makes this reachable mainly
        /// for the fixed pre-header bytes.
        /// </summary>
        static int WriteBytes(byte[] bytes, byte[] buf, int pos)
        {
            if (pos + bytes.Length > buf.Length) {
                throw TooLong();
            }
            bytes.CopyTo(buf, pos);
            return pos + bytes.Length;
        }

        static byte[] UnicodeBytes(string value)
        {
            // Null becomes an empty value, so the header is its 3-byte prefix alone. Otherwise the
            // text is UTF-16 big-endian with a two-byte zero terminator, so "ab" gives 6 bytes and
            // a 9-byte header.
            return value == null ? new byte[0] : Encoding.BigEndianUnicode.GetBytes(value + "\0");
        }

        static int EncodedLength(ObexHeaderId id, object value)
        {
            // These sizes must match what WriteHeader writes, because Create uses them to decide
            // what fits.
            switch (ObexHeaderCollection.Kind(id)) {
                case ObexHeaderCollection.KindUnicode:
                    return 3 + UnicodeBytes((string)value).Length;
                case ObexHeaderCollection.KindByteSeq:
                    return 3 + ((byte[])value).Length;
                case ObexHeaderCollection.KindOneByte:
                    return 2;
                default:
                    return 5;
            }
        }

        static int WriteHeader(ObexHeaderId id, object value, byte[] buf, int pos)
        {
            switch (ObexHeaderCollection.Kind(id)) {
                case ObexHeaderCollection.KindUnicode:
                case ObexHeaderCollection.KindByteSeq:
                    // A string value is not a byte array, so it goes through UnicodeBytes, while a
                    // byte array is written as it is.
                    byte[] bytes = value as byte[] ?? UnicodeBytes((string)value);
                    WriteIdAndLength(id, 3 + bytes.Length, buf, pos);
                    return WriteBytes(bytes, buf, pos + 3);
                case ObexHeaderCollection.KindOneByte:
                    buf[pos] = (byte)id;
                    buf[pos + 1] = (byte)value;
                    return pos + 2;
                default:
                    // The value must be a boxed int; it is written big-endian after the id.
                    int v = (int)value;
                    buf[pos] = (byte)id;
                    buf[pos + 1] = (byte)(v >> 24);
                    buf[pos + 2] = (byte)(v >> 16);
                    buf[pos + 3] = (byte)(v >> 8);
                    buf[pos + 4] = (byte)v;
                    return pos + 5;
            }
        }

        static void WriteIdAndLength(ObexHeaderId id, int length, byte[] buf, int pos)
        {
            buf[pos] = (byte)id;
            buf[pos + 1] = (byte)(length >> 8);
            buf[pos + 2] = (byte)length;
        }

        //--------------------------------------------------------------
        /// <summary>
        /// How many fixed bytes come before the headers: 4 for Connect and its response, 2 for
        /// SetPath, none otherwise.
        /// </summary>
        public int GetPreHeadersParseLength(ObexPduType type, byte code)
        {
            // A plain Response has no fixed bytes and falls to the default.
            switch (type) {
                case ObexPduType.ResponseToConnect:
                    return 4;
                case ObexPduType.Request:
                    if (code == (byte)ObexOpcode.ConnectPacket) {
                        return 4;
                    }
                    return code == (byte)ObexOpcode.SetPath ? 2 : 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the packet's length field, and how many bytes of the buffer follow the packet.
        /// </summary>
        public void ParseForLength(byte[] buffer, int length, out int pduLength, out int extraLength)
        {
            // At least three bytes are needed to reach the length field.
            if (length < PduHeaderLength) {
                throw InputTooShort();
            }
            pduLength = ReadLengthField(buffer, 1);
            // Input that holds only part of a packet throws here.
            if (pduLength > length) {
                throw InputTooShort();
            }
            // These are bytes that follow this packet in the buffer; input of 300 bytes with a
            // 255-byte packet leaves 45.
            extraLength = length - pduLength;
        }

        static ArgumentOutOfRangeException InputTooShort()
        {
            return new ArgumentOutOfRangeException("length", "Parse PDU is longer than the input buffer.");
        }

        internal static int ReadLengthField(byte[] buffer, int offset)
        {
            // Values below 3 are rejected; this reader also serves header lengths and the MRU in a
            // Connect response.
            int value = (buffer[offset] << 8) | buffer[offset + 1];
            if (value < PduHeaderLength) {
                throw new ProtocolViolationException("Illegal length field value.");
            }
            return value;
        }

        static ProtocolViolationException Overrun()
        {
            return new ProtocolViolationException("Overrun PDU in parsing.");
        }

        public ObexParsedResponsePdu ParseResponse(byte[] buffer, int length)
        {
            return (ObexParsedResponsePdu)Parse(ObexPduType.Response, buffer, length);
        }

        /// <summary>
        /// Parses a Connect response; its 4 fixed bytes come as the ProxyPreHeadersBytes header,
        /// and give the peer's MRU.
        /// </summary>
        public ObexParsedResponsePdu ParseResponseToConnect(byte[] buffer, int length)
        {
            var pdu = (ObexParsedResponsePdu)Parse(ObexPduType.ResponseToConnect, buffer, length);
            byte[] pre = pdu.Headers.GetByteSeq(ObexHeaderId.ProxyPreHeadersBytes);
            // The first fixed byte must equal the version this class sends in MakeConnectBytes.
            if (pre[0] != ObexVersion) {
                throw new ProtocolViolationException("OBEX peer bad version.");
            }
            // This bypasses CheckMru, but two bytes cap it at 65535 and ReadLengthField requires
            // at least 3. Unless an Mtu is set, the next GetSendBuffer reallocates to this size.
            m_mruPeer = ReadLengthField(pre, 2);
            return pdu;
        }

        public ObexParsedPdu Parse(ObexPduType type, byte[] buffer, int length)
        {
            int pduLength, extraLength;
            ParseForLength(buffer, length, out pduLength, out extraLength);
            byte code = buffer[0];
            ObexHeaderCollection headers = null;
            int pos = PduHeaderLength;
            // The fixed bytes are stored as ProxyPreHeadersBytes, the same form Create accepts on
            // the send side.
            int pre = GetPreHeadersParseLength(type, code);
            if (pre != 0) {
                if (pos + pre > pduLength) {
                    throw Overrun();
                }
                headers = new ObexHeaderCollection();
                headers.Add(ObexHeaderId.ProxyPreHeadersBytes, Slice(buffer, pos, pre));
                pos += pre;
            }
            // Headers stays null when the packet has neither fixed bytes nor headers.
            while (pos < pduLength) {
                if (headers == null) {
                    headers = new ObexHeaderCollection();
                }
                pos = ParseHeader(buffer, pos, pduLength, headers);
            }
            // Response and ResponseToConnect both yield ObexParsedResponsePdu, which the casts in
            // ParseResponse and ParseResponseToConnect rely on.
            if (type == ObexPduType.Request) {
                return new ObexParsedPdu(code, headers, extraLength);
            }
            return new ObexParsedResponsePdu(code, headers, extraLength);
        }

        static int ParseHeader(byte[] buffer, int pos, int end, ObexHeaderCollection headers)
        {
            var id = (ObexHeaderId)buffer[pos];
            int kind = ObexHeaderCollection.Kind(id);
            if (kind == ObexHeaderCollection.KindOneByte) {
                if (pos + 2 > end) {
                    throw Overrun();
                }
                headers.Add(id, buffer[pos + 1]);
                return pos + 2;
            }
            if (kind == ObexHeaderCollection.KindFourByte) {
                if (pos + 5 > end) {
                    throw Overrun();
                }
                headers.Add(id, (buffer[pos + 1] << 24) | (buffer[pos + 2] << 16) | (buffer[pos + 3] << 8) | buffer[pos + 4]);
                return pos + 5;
            }
            // Unicode and byte-sequence headers need their id and two-byte length before the
            // length can be read.
            if (pos + 3 > end) {
                throw Overrun();
            }
            // The length counts its own 3-byte prefix, so the value is len minus 3 bytes long.
            int len = ReadLengthField(buffer, pos + 1);
            if (pos + len > end) {
                throw Overrun();
            }
            byte[] value = Slice(buffer, pos + 3, len - 3);
            if (kind == ObexHeaderCollection.KindByteSeq) {
                headers.Add(id, value);
            } else {
                headers.Add(id, ParseUnicode(value));
            }
            return pos + len;
        }

        static string ParseUnicode(byte[] value)
        {
            // An empty value gives null, the reverse of UnicodeBytes turning null into no bytes.
            if (value.Length == 0) {
                return null;
            }
            if (value.Length % 2 != 0) {
                throw new ProtocolViolationException("Received Unicode header Odd length.");
            }
            // The two-byte zero terminator is checked, then dropped before decoding.
            if (value[value.Length - 1] != 0 || value[value.Length - 2] != 0) {
                throw new ProtocolViolationException("Received Unicode header not null-terminated.");
            }
            return Encoding.BigEndianUnicode.GetString(value, 0, value.Length - 2);
        }

        static byte[] Slice(byte[] buffer, int offset, int count)
        {
            // Each header gets its own copy, so reusing the receive buffer does not change parsed
            // values.
            byte[] result = new byte[count];
            Array.Copy(buffer, offset, result, 0, count);
            return result;
        }
    }
}
