/*
 * Drives ObexClientSession.Connect against canned peer responses and checks both the request bytes
 * it writes and the connection id it keeps. Each test builds a PairOfStream from a read-only
 * MemoryStream holding the response and a growable MemoryStream that captures what the session
 * sends. After Connect, the captured bytes are compared with the expected request, and
 * TryGetConnectionId reports whether a Connection Id header came back. The failure cases cover a
 * non-OK response code, a truncated response, a reply that is not a Connect response, and a
 * directed connect whose reply lacks a Who header matching the requested target.
 */
using System.Net;
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;
using ObexResponseCode = Obtario.Obex.Pdus.ObexResponseCode;
using ObexOpcode = Obtario.Obex.Pdus.ObexOpcode;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_Connect
    {
        private ObexClientSession Factory_ObexSession()
        {
            return Factory_ObexSession(null);
        }

        /// <summary>
        /// Every session built here gets 4096 as its size, which reappears as the last two bytes
        /// (0x10, 0x00) of each Connect request checked below.
        /// </summary>
        private ObexClientSession Factory_ObexSession(Stream strm)
        {
            return new ObexClientSession(strm, 4096);
        }

        /// <summary>
        /// Runs the tests in order outside NUnit's discovery. The ExpectedException attributes take
        /// effect only when NUnit runs a method as a test, so Assert.Throws checks the failing
        /// cases here instead.
        /// </summary>
        public void doAll()
        {
            connectSimple();
            connectGivesConnId();
            Assert.Throws<ObexResponseException>(connectNonOkResponse);
            Assert.Throws<EndOfStreamException>(connectShortResponseAndEof);
            Assert.Throws<ProtocolViolationException>(connectNonConnectTypeResponse);
        }

        #region Connect
        //-----
        [Test]
        public void connectSimple()
        {
            //
            var bufstrmMainIn = new MemoryStream(64);
            // The response holds two PDUs back to back. The first three bytes answer the Abort,
            // and the remaining seven answer the Connect, so Abort must be called before Connect.
            byte[] respOkBuf; MemoryStream respInStrm;
            // In the Connect reply, the two bytes after version 0x10 and flags 0x00 give the
            // peer's size, 0x0100 (256).
            respOkBuf = new byte[] { 0xA0, 0x00, 0x03,  0xA0, 0x00, 0x07, 0x10, 0x00, 0x01, 0x00 };
            respInStrm = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Abort();
            bgs.Connect();
            //
            byte[] expected; byte[] observed; int observedLength;
            // The Abort request (opcode 255, length 3) is followed by the Connect request (0x80,
            // length 7). In the Connect request, 0x10 and 0x00 are the version and flags, and
            // 0x1000 = 4096 matches the session's size.
            expected = new byte[] { 255, 0x00, 0x03,  0x80, 0x00, 0x07, 0x10, 0x00, 0x10, 0x00 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            // The Connect reply carries no Connection Id header, so none is stored.
            Assert.IsFalse(bgs.TryGetConnectionId(out connId));
        }

        [Test]
        public void connectGivesConnId()
        {
            // OBOD sec 5.2.3
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // The length 0x000C = 12 covers the whole array: seven Connect bytes plus a five-byte
            // header, 0xCB followed by FF 02 03 04, which becomes the connection id.
            respOkBuf = new byte[] { 0xA0, 0x00, 0x0C, 0x10, 0x00, 0x01, 0x00,  0xCB, 0xFF, 0x02, 0x03, 0x04 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect();
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x80, 0x00, 0x07, 0x10, 0x00, 0x10, 0x00 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsTrue(bgs.TryGetConnectionId(out connId));
            // The cast must be unchecked because 0xFF020304 exceeds int.MaxValue. It keeps the
            // same bit pattern as a negative int.
            Assert.AreEqual(unchecked((int)0xFF020304), connId);
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException))]
        public void connectNonOkResponse()
        {
            //
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // 0x90 is not the OK code, so Connect throws ObexResponseException and the buffer and
            // id checks after it never run.
            respOkBuf = new byte[] { 0x90, 0x00, 0x07, 0x10, 0x00, 0x01, 0x00 };
            respInStrm = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect();
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x80, 0x00, 0x07, 0x10, 0x00, 0x10, 0x00 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsFalse(bgs.TryGetConnectionId(out connId));
        }

        [Test]
        [ExpectedException(typeof(System.IO.EndOfStreamException), "Still reading the PDU at the end of the stream.")]
        public void connectShortResponseAndEof()
        {
            //
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // The length field claims 7, but only five bytes follow the stream start, so the read
            // reaches end of stream partway through the PDU.
            respOkBuf = new byte[] { 0x90, 0x00, 0x07, 0x10, 0x00 };
            respInStrm = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect();
            //
            Assert.Fail("should have thrown!");
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException))]
        public void connectNonConnectTypeResponse()
        {
            //
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // A bare three-byte OK reply lacks the version, flags and size fields a Connect
            // response carries, so it is rejected as a protocol violation rather than as a bad
            // response code.
            respOkBuf = new byte[3] { 0xA0, 0x00, 0x03 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect();
            //
            Assert.Fail("should have thrown!");
        }
        #endregion

        #region Connect with Target
        //-----
        [Test]
        public void connectDirected()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // The length 0x1F = 31 is made up of 7 Connect bytes, a 5-byte Connection Id header,
            // and a Who header (0x4A) of length 0x13 = 19. That leaves 16 value bytes, identical
            // to the target sent in the request.
            respOkBuf = new byte[] { 0xA0, 0x00, 0x1F, 0x10, 0x00, 0x01, 0x00,  0xCB, 0xFF, 0x02, 0x03, 0x04,  0x4A, 0x00, 0x13,
                0xF9, 0xEC,0x7B, 0xC4,0x95, 0x3C,0x11, 0xD2,0x98, 0x4E,0x52, 0x54,0x00, 0xDC,0x9E, 0x09 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect(ObexConstant.Target.FolderBrowsing);
            //
            byte[] expected; byte[] observed; int observedLength;
            // The request grows to 0x1A = 26: seven Connect bytes plus a 19-byte Target header
            // (0x46) carrying the same 16 bytes.
            expected = new byte[] { 0x80, 0x00, 0x1A, 0x10, 0x00, 0x10, 0x00,
                0x46, 0x00, 0x13, 0xF9, 0xEC,0x7B, 0xC4,0x95, 0x3C,0x11, 0xD2,0x98, 0x4E,0x52, 0x54,0x00, 0xDC,0x9E, 0x09 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsTrue(bgs.TryGetConnectionId(out connId));
            Assert.AreEqual(unchecked((int)0xFF020304), connId);
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xFE (PeerUnsupportedService).")]
        public void connectDirected_NotKnown_NoWhoInRsp()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // A plain OK Connect reply with no Who header. The session treats the directed connect
            // as failed and reports the PeerUnsupportedService code named in the expected message.
            respOkBuf = new byte[] { 0xA0, 0x00, 0x07, 0x10, 0x00,  0x01, 0x00 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect(ObexConstant.Target.FolderBrowsing);
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x80, 0x00, 0x1A, 0x10, 0x00, 0x10, 0x00,
                0x46, 0x00, 0x13, 0xF9, 0xEC,0x7B, 0xC4,0x95, 0x3C,0x11, 0xD2,0x98, 0x4E,0x52, 0x54,0x00, 0xDC,0x9E, 0x09 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsFalse(bgs.TryGetConnectionId(out connId));
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xFE (PeerUnsupportedService).")]
        public void connectDirected_NotKnown_DifferentWhoRspButSameLength()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // The Who header has the right length, 19 (total 7 + 19 = 26), but its 16 value bytes
            // differ from the target. Matching therefore depends on content, not on length alone.
            respOkBuf = new byte[] { 0xA0, 0x00, 0x1A, 0x10, 0x00,  0x01, 0x00,
                0x4A, 0x00, 0x13, 0x01,0x02,0x03, 0x04,0x05,0x06, 0x07,0x08,0x09,   0x00,0x01,0x02, 0x03,0x04,0x05,0x06 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect(ObexConstant.Target.FolderBrowsing);
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x80, 0x00, 0x1A, 0x10, 0x00, 0x10, 0x00,
                0x46, 0x00, 0x13, 0xF9, 0xEC,0x7B, 0xC4,0x95, 0x3C,0x11, 0xD2,0x98, 0x4E,0x52, 0x54,0x00, 0xDC,0x9E, 0x09 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsFalse(bgs.TryGetConnectionId(out connId));
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xFE (PeerUnsupportedService).")]
        public void connectDirected_NotKnown_DifferentLengthWhoRsp()
        {
            // OBOD sec 5.2.3
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream respInStrm;
            // The Who header length 0x09 leaves six value bytes instead of 16, and the total 0x10
            // = 16 is 7 + 9.
            respOkBuf = new byte[] { 0xA0, 0x00, 0x10, 0x10, 0x00 ,0x01, 0x00,
                0x4A, 0x00, 0x09, 0x01,0x02,0x03, 0x04,0x05,0x06 };
            respInStrm = new MemoryStream(respOkBuf, false);
            //
            PairOfStream pairStreams = new PairOfStream(respInStrm, bufstrmMainIn);
            ObexClientSession bgs = Factory_ObexSession(pairStreams);
            //
            bgs.Connect(ObexConstant.Target.FolderBrowsing);
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x80, 0x00, 0x1A, 0x10, 0x00, 0x10, 0x00,
                0x46, 0x00, 0x13, 0xF9, 0xEC,0x7B, 0xC4,0x95, 0x3C,0x11, 0xD2,0x98, 0x4E,0x52, 0x54,0x00, 0xDC,0x9E, 0x09 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
            int connId;
            Assert.IsFalse(bgs.TryGetConnectionId(out connId));
        }
        #endregion
    };//class
}
