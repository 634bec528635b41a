/*
 * Feeds hand-built OBEX packets to ObexPduFactory's parsers and checks the results: response code,
 * header collection and leftover length, plus the peer MRU the factory records for connect
 * responses. Each packet is a byte array: a code, a two-byte big-endian total length, then
 * headers. The top two bits of a header ID pick its form. A Unicode string or a byte sequence
 * carries its own two-byte length, while a one-byte or four-byte value has a fixed size. Malformed
 * packets must raise ProtocolViolationException with specific messages. The public static
 * make/assert pairs build a packet and check its parse, and can be called from outside this
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using NUnit.Framework;
using System.Diagnostics;
using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
    [TestFixture]
    public class Test_Parse
    {

        /// <summary>
        /// Every test gets a new factory built with 1024, so a peer MRU recorded in one test never
        /// carries into another.
        /// </summary>
        static ObexPduFactory getPduF() {
            ObexPduFactory pduFact = new ObexPduFactory(1024);
            return pduFact;
        }

        /// <summary>
        /// Not marked as a test; calls three cases in turn, and the empty catch swallows the
        /// bad-version case's exception so the run continues.
        /// </summary>
        public void doAll() {
            this.connectResponse_WithOne4byteHeader();
            this.connectResponseNotExpected_ThusWithOneStringHeader();
            try {
                this.connectResponseBadPeerVersion();
            }
            catch
            {
            }
        }
        #region One Connect test

        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "Overrun PDU in parsing.")]
        public void connectResponseNotEnough() {
            // Seven bytes, but the length field says 6. A connect response needs 7: 3 head bytes
            // plus version, flags and a two-byte MRU. The MRU's second byte therefore lies past
            // the declared end, and parsing must fail.
            Byte[] pduBuf = new Byte[]
                {
                    0xA0,
                    0x00,   6,
                    0x10, 0x00,
                    0x09,
                    0x00
                };
            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu response = pduFact.ParseResponseToConnect(pduBuf, pduBuf.Length);
            Assert.AreEqual(0, response.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, response.ResponseCode);
            Assert.AreEqual(1, response.Headers.Count);
            Assert.AreEqual(new byte[] { 0x10, 0x00, 0x09, 0x00 },
                response.Headers.GetByteSeq(ObexHeaderId.ProxyPreHeadersBytes));
            Assert.AreEqual(2304, pduFact.m_mruPeer);
        }

        [Test]
        public void connectResponse_WithOne4byteHeader() {
            // 12 = 3 head bytes + 4 connect fields (version 0x10, flags 0, MRU 0x0900) + a 5-byte
            // ConnectionId header made of its ID and four value bytes.
            Byte[] pduBuf = new Byte[]
                {
                    0xA0,
                    0x00,   12,
                    0x10, 0x00, 0x09, 0x00,
                    (byte)ObexHeaderId.ConnectionId, 0x00, 0x7A, 0x00, 00
                };
            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu response = pduFact.ParseResponseToConnect(pduBuf, pduBuf.Length);
            Assert.AreEqual(0, response.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, response.ResponseCode);
            // The connect fields are stored as a byte-sequence header under ProxyPreHeadersBytes,
            // which is why two headers are counted.
            Assert.AreEqual(2, response.Headers.Count);
            Assert.AreEqual(new byte[] { 0x10, 0x00, 0x09, 0x00 },
                response.Headers.GetByteSeq(ObexHeaderId.ProxyPreHeadersBytes));
            // Value bytes 00 7A 00 00 read big-endian: 0x7A × 65536 = 7995392.
            Assert.AreEqual(7995392, response.Headers.GetFourByte(ObexHeaderId.ConnectionId));
            // MRU bytes 0x09, 0x00 give 9 × 256 = 2304.
            Assert.AreEqual(2304, pduFact.m_mruPeer);
        }

        [Test]
        public void connectResponseMaxMru() {
            // The MRU 0xFFFF is the largest two bytes can hold; it must be accepted and recorded
            // as 65535.
            Byte[] pduBuf = new Byte[]
                {
                    0xA0,
                    0x00,   7,
                    0x10, 0x00, 0xFF, 0xFF
                };
            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu response = pduFact.ParseResponseToConnect(pduBuf, pduBuf.Length);
            Assert.AreEqual(0, response.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, response.ResponseCode);
            Assert.AreEqual(1, response.Headers.Count);
            Assert.AreEqual(new byte[] { 0x10, 0x00, 0xFF, 0xFF }, response.Headers.GetByteSeq(ObexHeaderId.ProxyPreHeadersBytes));
            Assert.AreEqual(65535, pduFact.m_mruPeer);
        }
        #endregion

        [Test]
        public void connectResponseNotExpected_ThusWithOneStringHeader(){
            // Same bytes as connectResponse_WithOne4byteHeader, but given to ParseResponse, which
            // reads no connect fields, so the 0x10 after the length is taken as a header ID.
            Byte[] pduBuf = new Byte[]
                {
                    0xA0,
                    0x00,   12,
                    0x10, 0x00, 0x09, 0x00,
                    (byte)ObexHeaderId.ConnectionId, 0x00, 0x7A, 0x00, 00
                };
            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu response = pduFact.ParseResponse(pduBuf, pduBuf.Length);
            Assert.AreEqual(0, response.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, response.ResponseCode);
            Assert.AreEqual(1, response.Headers.Count);
            // 0x10 has top bits 00, so it is a Unicode header, here of length 9. Its six content
            // bytes hold three UTF-16 big-endian units. The pair 0x00 and the ConnectionId byte is
            // the first character, 0x00 0x7A is 'z', and 0x00 0x00 ends the string. The rest of
            // the packet is thus one header.
            Assert.AreEqual("Ëz", response.Headers.GetString((ObexHeaderId)0x10));
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "OBEX peer bad version.")]
        public void connectResponseBadPeerVersion() {
            // Version byte 0x15 instead of the 0x10 the connect parser accepts in the other tests;
            // the parser must reject it.
            Byte[] pduBuf = new Byte[]
                {
                    0xA0,
                    0x00,   12,
                    0x15, 0x00, 0x09, 0x00,
                    (byte)ObexHeaderId.ConnectionId, 0x00, 0x7A, 0x00, 00
                };
            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu response = pduFact.ParseResponseToConnect(pduBuf, pduBuf.Length);
        }

        [Test]
        public void byteseqOneEmpty() {
            // Header 0x40 with length 3 covers only its own ID and length, so its value is an
            // empty byte array; 3 + 3 gives the PDU length 6.
            Byte[] pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   6,
                    0x40, 0x00, 0x03
			    };
            Byte[] valA = new Byte[0];
            ObexPduFactory pduFact = getPduF();
            // Parse returns the base PDU type; the cast relies on ObexPduType.Response yielding a
            // response PDU.
            ObexParsedResponsePdu response = (ObexParsedResponsePdu)pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, response.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(response.Code, 0x80);
            Assert.IsNotNull(response.Headers, "Should return header(s)");
            Assert.AreEqual(1, response.Headers.Count, "Should return 1 header");
            Assert.IsTrue(response.Headers.Contains((ObexHeaderId)0x40), "Header should exist of ID 0x40");
            Assert.AreEqual(valA, response.Headers.GetByteSeq((ObexHeaderId)0x40));
        }

        /// <summary>
        /// Shortest response: only the 3-byte head, with a length field of 3 and no headers; valA
        /// is null because there is no header value to compare.
        /// </summary>
        public static void makeResponseMinimum_3(out Byte[] pduBuf, out Byte[] valA) {
            pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   3,
			    };
            valA = null;
        }

        /// <summary>
        /// valA is not used; a headerless response must give a null collection, not an empty one.
        /// </summary>
        public static void assertResponseMinimum_3(Byte[] valA, Byte code, ObexHeaderCollection headers, int extraLength) {
            Assert.AreEqual(0, extraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(code, 0x80);
            Assert.IsNull(headers, "Should not return header(s)");
        }

        /// <summary>
        /// Adapter for a parsed response: its ResponseCode is cast to the byte code the core
        /// overload compares.
        /// </summary>
        public static void assertResponseMinimum_3(Byte[] valA, ObexParsedResponsePdu pdu) {
            assertResponseMinimum_3(valA, (byte)pdu.ResponseCode, pdu.Headers, pdu.ExtraLength);
        }

        /// <summary>
        /// 11 = 3-byte head + a 0x40 header of length 8 (3 bytes of ID and length, then the 5 bytes
        /// returned in valA).
        /// </summary>
        public static void makeResponseSmallish_11(out Byte[] pduBuf, out Byte[] valA) {
            pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   11,
                    0x40, 0x00, 0x08, 
		            0x09, 0x24, 0x00, 0xfe, 0xef,
			    };
            valA = new Byte[] { 0x09, 0x24, 0x00, 0xfe, 0xef };
        }

        public static void assertResponseSmallish_11(Byte[] valA, ObexParsedResponsePdu pdu) {
            assertResponseSmallish_11(valA, (byte)pdu.ResponseCode, pdu.Headers, pdu.ExtraLength);
        }

        /// <summary>
        /// Same check for a PDU from the generic Parse, using its raw Code.
        /// </summary>
        public static void assertResponseSmallish_11(Byte[] valA, ObexParsedPdu pdu) {
            assertResponseSmallish_11(valA, pdu.Code, pdu.Headers, pdu.ExtraLength);
        }

        public static void assertResponseSmallish_11(Byte[] valA, Byte code, ObexHeaderCollection headers, int extraLength) {
            Assert.AreEqual(0, extraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(code, 0x80);
            Assert.IsNotNull(headers, "Should return header(s)");
            Assert.AreEqual(1, headers.Count, "Should return 1 header");
            Assert.IsTrue(headers.Contains((ObexHeaderId)0x40), "Header should exist of ID 0x40");
            Assert.AreEqual(valA, headers.GetByteSeq((ObexHeaderId)0x40));
        }

        [Test]
        public void byteseqOne() {
            Byte[] pduBuf; Byte[] valA;
            Test_Parse.makeResponseSmallish_11(out pduBuf, out valA);

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
            Test_Parse.assertResponseSmallish_11(valA, pdu);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "Overrun PDU in parsing.")]
        public void byteseqOne_NotEnough() {
            // Header 0x40 claims 9 bytes, so it would end at offset 3 + 9 = 12. That is past both
            // the declared PDU length 10 and the 11-byte buffer, so parsing must throw rather than
            // read past the end.
            Byte[] pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   10,
                    0x40, 0x00, 0x09,

                    0x09, 0x24, 0x00, 0xfe, 0xef,
			    };
            Byte[] valA = new Byte[] { 0x09, 0x24, 0x00, 0xfe , 0xef};
            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
        }

        /// <summary>
        /// Builds the largest packet a 16-bit length allows: total 65535, with one 0x40 header
        /// filling it.
        /// </summary>
        public static void makeFullSizeResponse(out Byte[] pduBuf, out Byte[] valA){
            // 65535 minus the 3-byte head and the header's own 3 bytes of ID and length.
            int h00004SizeInBytes = 65529;
            // Lengths are big-endian: 65535 gives 0xFF 0xFF, and the header length 65532 gives
            // 0xFF 0xFC; 3 + 65532 reaches exactly the end of the packet.
            Byte[] PduResponseBeginningSmall = new Byte[]{
                    0x80, 65535 >> 8, 65535 & 0xFF,
                    0x40, 65535 >> 8, (65535 - 3) & 0xFF,
            };
            // The rest of the buffer stays zero, so the expected value is an all-zero array of
            // 65529 bytes.
            pduBuf = new Byte[65535];

            PduResponseBeginningSmall.CopyTo(pduBuf, 0);

            valA = new Byte[h00004SizeInBytes];
        }

        public static void assertFullSizeResponse(Byte[] valA, ObexParsedResponsePdu pdu) {
            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains((ObexHeaderId)0x40), "Header should exist of ID 0x40");
            Assert.AreEqual(valA, pdu.Headers.GetByteSeq((ObexHeaderId)0x40));
        }

        [Test]
        public void byteseqOne_Full64K() {
            Byte[] pduBuf; Byte[] valA;
            Test_Parse.makeFullSizeResponse(out pduBuf, out valA);

            ObexPduFactory pduFact = getPduF();
            ObexParsedResponsePdu pdu = (ObexParsedResponsePdu)pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
            Test_Parse.assertFullSizeResponse(valA, pdu);
        }

        [Test]
        public void byteseqThreeOf() {
            // 18 = 3 head + 8 for the 0x40 header + 3 for an empty 0x7F header + 4 for a 0x43
            // header holding the single byte 0x63.
            Byte[] pduBuf = new Byte[]
            {
                0x80,
                    0x00,   18,
                    0x40, 0x00, 0x08,	//  byte[5]

                    0x09, 0x24, 0x00, 0xfe, 0xef,

                    0x7F,
                    0x00, 0x03, 0x43, 0x00, 0x04, 0x63	// [0x43]{0x63}
            };
            Byte[] valA = new Byte[] { 0x09, 0x24, 0x00, 0xfe, 0xef };

            Byte[] valB = new Byte[0];
            Byte[] valC = new Byte[] { 0x63 };

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(3, pdu.Headers.Count, "Should return 3 headers");
            Assert.IsTrue(pdu.Headers.Contains((ObexHeaderId)0x40), "Header should exist of ID 0x40");
            Assert.AreEqual(valA, pdu.Headers.GetByteSeq((ObexHeaderId)0x40));
            // The test expects the empty 0x7F header to be read back under ProxyPreHeadersBytes.
            Assert.AreEqual(valB, pdu.Headers.GetByteSeq(ObexHeaderId.ProxyPreHeadersBytes));
            Assert.AreEqual(valC, pdu.Headers.GetByteSeq((ObexHeaderId)0x43));
        }

        [Test]
        public void stringOne() {
            // 16 = 3 + 13. The Name header's 13 bytes are 3 of ID and length, four UTF-16
            // big-endian characters (8 bytes) and a two-byte zero terminator.
            Byte[] pduBuf = new Byte[]
            {
                0x80,
                    0x00,   16,
                    0x01, 0x00, 13,	//  byte[13]

                    0x00, (byte)'a', 0x00, (byte)'b', 0x00, (byte)'c', 0x00, (byte)'d', 0x00, 0x00
            };
            string valA = "abcd";

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains(ObexHeaderId.Name), "Header should exist of ID 0x01");
            Assert.AreEqual(valA, pdu.Headers.GetString(ObexHeaderId.Name));
        }

        [Test]
        public void stringEmpty() {
            // Header 0x3F has top bits 00, so it is Unicode; length 5 holds only the terminator,
            // which must decode to an empty string.
            Byte[] pduBuf = new Byte[]{
                    0x80,
                    0x00,   8,
                    0x3F, 0x00, 5,	//  byte[5]

                    0x00, 0x00
            };
            string valA = ""; 

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains((ObexHeaderId)0x3F), "Header should exist of ID 0x3F");
            Assert.AreEqual(valA, pdu.Headers.GetString((ObexHeaderId)0x3F));
        }

        [Test]
        public void stringNoContent() {
            // Length 3 leaves no content, not even a terminator; the expected value is null, which
            // sets it apart from the empty string in stringEmpty.
            Byte[] pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   0x06,
                    0x3F, 0x00, 0x03,
			    };

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains((ObexHeaderId)0x3F), "Header should exist of ID 0x3F");
            Assert.IsNull(pdu.Headers.GetString((ObexHeaderId)0x3F));
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "Received Unicode header Odd length.")]
        public void stringOddLength() {
            // Header length 12 leaves 9 content bytes, an odd count that cannot form whole UTF-16
            // units.
            Byte[] pduBuf = new Byte[]
            {
                0x80,
                    0x00,   15,
                    0x01, 0x00, 12,	//  byte[12]

                    0x00, (byte)'a', 0x00, (byte)'b', 0x00, (byte)'c', 
                    (byte)'d', 0x00, 0x00
            };
            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
            Assert.Fail("Should throw, illegal string format!");
        }
        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "Received Unicode header not null-terminated.")]
        public void stringNoTermination() {
            // Header length 9 leaves 6 bytes. The count is even, but the last pair is 0x00 'c',
            // not the required zero pair.
            Byte[] pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   0x0C,
                    0x01, 0x00, 9,

                    0x00, (byte)'a', 0x00, (byte)'b', 0x00, (byte)'c', 
			    };
            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
            Assert.Fail("Should throw, illegal string format!");
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException),
            "Received Unicode header Odd length.")]
        public void stringTerminationOnlyOneByte() {
            // Header length 10 leaves 7 bytes, and the lone trailing 0x00 makes the count odd. The
            // expected message shows the odd-length check fires before the termination check.
            Byte[] pduBuf = new Byte[]
                {
                    0x80,
                    0x00,   0x0D,
                    0x01, 0x00, 10,

                    0x00, (byte)'a', 0x00, (byte)'b', 0x00, (byte)'c', 0x00,
			    };
            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);
            Assert.Fail("Should throw, illegal string format!");
        }

        /// <summary>
        /// Tiles src end to end across dst; dst's length must be a whole multiple of src's, or
        /// ArgumentException is thrown. For example, a 2-byte pattern over 65528 bytes is copied
        /// 32764 times.
        /// </summary>
        void fillExactly(Byte[] src, Byte[] dst){
            int numOf = dst.Length / src.Length;
            if(numOf * src.Length != dst.Length){
                throw new ArgumentException("src must fit exactly into dst");
            }
            int offs = 0;
            for (int ix = 0; ix < numOf; ix++){
                src.CopyTo(dst, offs);
                offs += src.Length;
            }
            System.Diagnostics.Debug.Assert(offs == dst.Length);
        }

        [Test]
        public void stringFull64k(){
            // 65529 is 65535 minus 3 head bytes and 3 header bytes, the most content a Name header
            // can hold; rounding down makes it 65528.
            int chunkSize = 65529;
            chunkSize = chunkSize/2*2;   //round down to even number, so final will fit
            Byte[] basePart = new Byte[chunkSize];
            byte[] valA;
            string expected;
            ObexPduFactory pduFact;
            ObexParsedPdu pdu;
// contents of header
            Byte[] repeatMe = new Byte[] { 00, 122};
            fillExactly(repeatMe, basePart);
            // Overwrite the last pair with the zero terminator.
            basePart[basePart.Length - 1] = 0x00;
            basePart[basePart.Length - 2] = 0x00;
// PDU buffer
            valA = new byte[6 + basePart.Length];
            // Total length 0xFFFE = 65534 = 6 + 65528; Name header length 0xFFFB = 65531 = 3 +
            // 65528.
            Byte[] beginning = new Byte[]{0x80,
                0xFF, 0xFE,
                0x01, 0xFF, 0xFB };
            beginning.CopyTo(valA, 0);
            basePart.CopyTo(valA, 6);
//  expected result string
            expected = string.Empty.PadRight((chunkSize-1)/2, 'z');
// go
            pduFact = getPduF();
            // 65528 bytes make 32764 UTF-16 units, one of them the terminator, so the string is
            // 32763 'z' characters, matching (chunkSize - 1) / 2 with integer division.
            pdu = pduFact.Parse(ObexPduType.Response, valA, valA.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains(ObexHeaderId.Name), "Header should exist of ID 0x01");
            Assert.AreEqual(expected, pdu.Headers.GetString(ObexHeaderId.Name));
        }

        [Test]
        public void stringOne_withSupplementaryChar(){
            // 20 = 3 + 17. The header holds 'Andy' (8 bytes), the surrogate pair D808 DC04 (4
            // bytes) and the terminator (2 bytes).
            Byte[] pduBuf = new Byte[]
            {
                0x80,
                    0x00,   20,
                    0x01, 0x00, 17,	//  byte[17]

                    0x00, (byte)'A', 0x00, (byte)'n', 0x00, (byte)'d', 0x00, (byte)'y'
                    ,0xD8, 0x08, 0xDC, 0x04
                    , 0x00, 0x00,
            };
            // U+12004 minus 0x10000 leaves 0x2004. Its top 10 bits (8) give the high surrogate
            // 0xD808, and its low 10 bits (4) give 0xDC04. The decoder must keep the pair together
            // as one character.
            string valA = "Andy\U00012004";

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0x80);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(1, pdu.Headers.Count, "Should return 1 header");
            Assert.IsTrue(pdu.Headers.Contains(ObexHeaderId.Name), "Header should exist of ID 0x01");
            Assert.AreEqual(valA, pdu.Headers.GetString(ObexHeaderId.Name));
        }
        [Test]
        public void onebyteFourOf() {
            // Response code 0 and four one-byte headers: IDs with top bits 10 carry one value byte
            // and no length field, so each header takes 2 bytes.
            Byte[] pduBuf = new Byte[]
            {
                0x00,
                    0x00,   11,		//  packet length: head (3) + content (8)

                    0x80, 0x01,
                    0xBF, 0x63,
                    0x89, 0x17,
                    0x8F, 0xFF
            };

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(4, pdu.Headers.Count, "Should return 4 header");
            Assert.AreEqual((byte)1, pdu.Headers.GetOneByte((ObexHeaderId)0x80));
            // 0x63 is 99 and 0x17 is 23.
            Assert.AreEqual((byte)99, pdu.Headers.GetOneByte((ObexHeaderId)0xBF));
            Assert.AreEqual((byte)23, pdu.Headers.GetOneByte((ObexHeaderId)0x89));
            Assert.AreEqual((byte)255, pdu.Headers.GetOneByte((ObexHeaderId)0x8F));
        }

        [Test]
        public void fourbyteFourOf() {
            // IDs with top bits 11 carry four big-endian value bytes and no length field, so each
            // header is 5 bytes and 3 + 4 × 5 = 23.
            Byte[] pduBuf = new Byte[]
            {
                0x00,
                    0x00,   23,		//  packet length: head (3) + content (20)
                    0xC0, 0x01, 0x02, 0x03, 0x04
                    , 0xFF, 0x63, 0x00, 0x00
                    , 0x87, 0xC9, 0x17, 0x00
                    , 0x00, 0xF1, 0xCF, 0xFF
                    , 0x00, 0x00, 0x15
            };

            ObexPduFactory pduFact = getPduF();
            ObexParsedPdu pdu = pduFact.Parse(ObexPduType.Response, pduBuf, pduBuf.Length);

            Assert.AreEqual(0, pdu.ExtraLength, "Should be exactly bytes as PDU length");
            Assert.AreEqual(pdu.Code, 0);
            Assert.IsNotNull(pdu.Headers, "Should return header(s)");
            Assert.AreEqual(4, pdu.Headers.Count, "Should return 4 headers");
            // 0x01020304 = 16909060; ObexHeaderId.Count is expected to name the 0xC0 header.
            Assert.AreEqual(16909060, pdu.Headers.GetFourByte(ObexHeaderId.Count));
            // 0x63000087 = 99 × 16777216 + 135 = 1660944519.
            Assert.AreEqual(1660944519, pdu.Headers.GetFourByte((ObexHeaderId)0xFF));
            // 0x170000F1 = 23 × 16777216 + 241 = 385876209.
            Assert.AreEqual(385876209, pdu.Headers.GetFourByte((ObexHeaderId)0xC9));
            // 0xFF000015 read as a signed 32-bit value is 0xFF000015 − 2^32 = −16777195, so the
            // value comes back signed. CreatorId is expected to name the 0xCF header.
            Assert.AreEqual(-16777195, pdu.Headers.GetFourByte(ObexHeaderId.CreatorId));
        }
    }
}
