/*
 * Checks how ObexClientSession reads PDUs from its input stream: readResponse parses a whole
 * response PDU, and readPdu returns the raw bytes of one PDU plus their length. Inputs come from
 * Test_Parse's builders or from literal byte arrays, fed either whole or through chunking
 * wrappers, so the reader has to assemble one PDU from reads of varying size. When the input ends
 * early the expected result is EndOfStreamException, and a PDU longer than the session's buffer
 * size must raise ProtocolViolationException. The readPdu cases check that back-to-back PDUs are
 * split using their own length fields.
 */
using System.IO;
using NUnit.Framework;

using Obtario.Obex.Pdus;
using Obtario.Obex.Tests.Pdus;
using Obtario.TestsInfrastructure;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_ReadPdu
    {
        #region OBEX Session Response PDU reading
        [Test]
        public void readResponse_11_all()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // The second constructor argument is the buffer size, which bounds the largest PDU the
            // session will accept.
            ObexClientSession session = new ObexClientSession(strm, 4096);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test]
        public void readResponse_11_in2s()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // The PDU has to be assembled across the chunked reads, so this checks that the reader
            // loops until the declared length is in.
            Stream small = new SmallChunkStream(strm, 2);
            ObexClientSession session = new ObexClientSession(small, 4096);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test,ExpectedException(typeof(EndOfStreamException))]
        public void readResponse_11_butShortInputOnly10_in2s()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            // The input stops one byte short of the PDU. The reader must raise
            // EndOfStreamException and not return a partial PDU.
            Stream strm = new MemoryStream(bytes, 0, bytes.Length - 1, false);
            Stream small = new SmallChunkStream(strm, 2);
            ObexClientSession session = new ObexClientSession(small, 4096);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test, ExpectedException(typeof(EndOfStreamException))]
        public void readResponse_11_butShortInputOnly2_in2s()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            // Only the opcode and the high byte of the length arrive, so the stream ends before
            // the length field is complete.
            Stream strm = new MemoryStream(bytes, 0, 2, false);
            Stream small = new SmallChunkStream(strm, 2);
            ObexClientSession session = new ObexClientSession(small, 4096);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test]
        public void readResponse_11_in1s()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // Same PDU delivered in the smallest chunk size.
            Stream small = new SmallChunkStream(strm, 1);
            ObexClientSession session = new ObexClientSession(small, 4096);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test, ExpectedException(typeof(System.Net.ProtocolViolationException), "Received PDU is bigger than our buffer size.")]
        public void readResponse_11_in2s_shortBufSize4()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            Stream small = new SmallChunkStream(strm, 2);
            // A 4-byte buffer is too small for this response, and the size check must raise
            // ProtocolViolationException with the shown message.
            ObexClientSession session = new ObexClientSession(small, 4);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }
        [Test, ExpectedException(typeof(System.Net.ProtocolViolationException), "Received PDU is bigger than our buffer size.")]
        public void readResponse_11_in2s_shortBufSize10()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            Stream small = new SmallChunkStream(strm, 2);
            // The test relies on this response being longer than 10 bytes, so a buffer of 10 is
            // still rejected.
            ObexClientSession session = new ObexClientSession(small, 10);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test, ExpectedException(typeof(System.Net.ProtocolViolationException), "Received PDU is bigger than our buffer size.")]
        public void readResponse_3_in2s_shortBufSize2()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseMinimum_3(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            Stream small = new SmallChunkStream(strm, 2);
            // A 2-byte buffer cannot hold even the 3-byte minimum PDU, which is still rejected as
            // too big.
            ObexClientSession session = new ObexClientSession(small, 2);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseMinimum_3(expected, got);
        }

        [Test]
        public void readResponse_MaxSize_19s()
        {
            byte[] bytes, expected;
            Test_Parse.makeFullSizeResponse(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // 65535 is enough for the full-size response.
            ObexClientSession session = new ObexClientSession(strm, 65535);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertFullSizeResponse(expected, got);
        }

        [Test, ExpectedException(typeof(System.Net.ProtocolViolationException), "Received PDU is bigger than our buffer size.")]
        public void readResponse_MaxSize_19s_bufShortBy1()
        {
            byte[] bytes, expected;
            Test_Parse.makeFullSizeResponse(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // One byte less is rejected. Together with the test above, this pins the full-size
            // response at 65535 bytes, the largest value a 16-bit OBEX length field holds.
            ObexClientSession session = new ObexClientSession(strm, 65534);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertFullSizeResponse(expected, got);
        }
        #endregion

        [Test]
        public void readPdu_twoOf()
        {
            // Two 3-byte PDUs back to back; each readPdu call must consume only the bytes its
            // length field counts.
            byte[] bytes1 = { 0x80, 0, 3, 0x10, 0, 3, };
            byte[] expected1 = { 0x80, 0, 3, };
            byte[] expected2 = { 0x10, 0, 3, };
            Stream strm = new MemoryStream(bytes1, false);
            ObexClientSession session = new ObexClientSession(strm, 4096);
            byte[] buf2; int len2;
            session.readPdu(out buf2, out len2);
            // The returned buffer can be longer than the PDU, so the comparison uses len.
            Tests_Values.Assert_AreEqual_Buffer(expected1, buf2, len2);
            session.readPdu(out buf2, out len2);
            Tests_Values.Assert_AreEqual_Buffer(expected2, buf2, len2);
        }

        [Test]
        public void readPdu_threeOf()
        {
            // The middle PDU declares 10 = 3 + seven payload bytes. The first and last opcodes are
            // not standard response codes, and readPdu still returns them as they are.
            byte[] bytes = {
			    0x10,0, 3,
			    0x80, 0, 10, 1,2,3,4,5,6,7,
			    0x55, 0, 3};

            byte[] expected1 = { 0x10, 0, 3, };
            byte[] expected2 = { 0x80, 0, 10, 1, 2, 3, 4, 5, 6, 7, };
            byte[] expected3 = { 0x55, 0, 3, };

            Stream strm = new MemoryStream(bytes, false);
            ObexClientSession session = new ObexClientSession(strm, 4096);
            byte[] buf; int len;
            session.readPdu(out buf, out len);
            Tests_Values.Assert_AreEqual_Buffer(expected1, buf, len);

            session.readPdu(out buf, out len);
            Tests_Values.Assert_AreEqual_Buffer(expected2, buf, len);

            session.readPdu(out buf, out len);
            Tests_Values.Assert_AreEqual_Buffer(expected3, buf, len);
        }

        [Test]
        public void readPdu_decreasing()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // Reads of 5, 3, 2 and 1 bytes, so PDU fields straddle read boundaries in a different
            // place than with fixed chunks.
            Stream small = new SmallVaryingChunkStream(strm, new int[] { 5, 3, 2, 1 });
            ObexClientSession session = new ObexClientSession(small, 128);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }

        [Test]
        public void readPdu_increasing()
        {
            byte[] bytes, expected;
            Test_Parse.makeResponseSmallish_11(out bytes, out expected);
            Stream strm = new MemoryStream(bytes, false);
            // The same check with chunk sizes that grow, so the first field arrives one byte at a
            // time.
            Stream small1 = new SmallVaryingChunkStream(strm, new int[] { 1, 2, 3, 5 });
            ObexClientSession session = new ObexClientSession(small1, 128);
            ObexParsedResponsePdu got = session.readResponse();
            Test_Parse.assertResponseSmallish_11(expected, got);
        }
    }
}
