/*
 * Checks when ObexPduFactory sets or clears the 0x80 Final bit in the first byte of the request
 * and response PDUs it creates. The factory's MRU is capped at 40 bytes, so not every input fits
 * in one PDU. Six private helpers supply the inputs: no headers, one header, or two headers, each
 * with or without a body stream. Each request_/response_ method pairs one helper with
 * CreateRequest or CreateResponse and asserts what was consumed: headers written are removed from
 * the collection, and the body bytes taken show up as BodyStreamLength. The test methods then
 * check the first byte, or expect ProtocolViolationException when the Final bit can't be honoured.
 */
using System;
using System.IO;

using NUnit.Framework;

using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
    /// <summary>
    /// Tests how the PDU factory sets and clears the Final bit.
    /// </summary>
    /// <remarks>
    /// Test PDU-Factory options wrt Final-Flag:
    ///  - CreateResponse, CreateRequest
    ///  - 1 Header, 2 Headers, or None; with and without a body stream
    /// </remarks>
    [TestFixture]
    public class Test_SettingClearingFinalBit
    {
        /// <summary>
        /// The 40-byte limit decides what fits. The 3-byte opcode and length prefix plus one
        /// 20-byte ObjectClass header (3-byte header prefix + 20) make 26 bytes. A second such
        /// header would bring the total to 49, which does not fit.
        /// </summary>
        private const int SmallMru = 40;
        #region private functions setting initial variables
        /// <summary>
        /// Gives neither headers nor a stream, so the PDU carries only its 3-byte prefix.
        /// </summary>
        private void hNsN(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = null;
            strm = null;
        }
        /// <summary>
        /// One 20-byte header, whose 23 encoded bytes fit after the prefix, so the collection
        /// should be emptied.
        /// </summary>
        private void hsN(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = new ObexHeaderCollection();
            headers.Add(ObexHeaderId.ObjectClass, twentyBytesOfStuff);
            strm = null;
        }
        /// <summary>
        /// Two 20-byte headers; only the first fits in 40 bytes, so one stays in the collection.
        /// </summary>
        private void hTMsN(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = new ObexHeaderCollection();
            headers.Add(ObexHeaderId.ObjectClass, twentyBytesOfStuff);
            headers.Add(ObexHeaderId.AuthResponse, twentyBytesOfStuff);
            strm = null;
        }

        /// <summary>
        /// A stream only, over the shared 20-byte array. The stream is opened read-only, so the
        /// factory can't change the static data other tests reuse.
        /// </summary>
        private void hNs(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = null;
            strm = new MemoryStream(twentyBytesOfStuff, false);
        }
        /// <summary>
        /// One header plus a stream. After 26 bytes of prefix and header, 14 remain, of which the
        /// body header takes 3, leaving 11 body bytes.
        /// </summary>
        private void hs(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = new ObexHeaderCollection();
            headers.Add(ObexHeaderId.ObjectClass, twentyBytesOfStuff);
            strm = new MemoryStream(twentyBytesOfStuff, false);
        }
        /// <summary>
        /// Two headers plus a stream; the second header already does not fit, so no body can
        /// follow.
        /// </summary>
        private void hTMs(out ObexHeaderCollection headers, out Stream strm)
        {
            headers = new ObexHeaderCollection();
            headers.Add(ObexHeaderId.ObjectClass, twentyBytesOfStuff);
            headers.Add(ObexHeaderId.AuthResponse, twentyBytesOfStuff);
            strm = new MemoryStream(twentyBytesOfStuff, false);
        }
        #endregion
        #region initial variable values

        /// <summary>
        /// Only the 20-byte size of this array matters to the assertions, which check counts and
        /// lengths, never its contents.
        /// </summary>
        static readonly byte[] twentyBytesOfStuff = new byte[]
            {
                0x5C, 0x27, 0xD5, 9,
                0x43, 0x17, 0x5C, 0xC9,
                0, 0x16, 0x47, 0x97,
                0x1A, 0x4C, 0x5B, 0x98,
                0xFF, 0x5A, 1, 0x36
            };
        #endregion

        #region Helper functions

        /// <summary>
        /// Copies m_mruLocal into m_mruPeer so that created PDUs are limited to SmallMru bytes;
        /// request_hs and response_hs confirm this by seeing a PDU of exactly 40 bytes.
        /// </summary>
        private static ObexPduFactory getPdusSmall()
        {
            ObexPduFactory pdus = new ObexPduFactory(SmallMru);
            pdus.m_mruPeer = pdus.m_mruLocal;
            Assert.AreEqual(SmallMru, pdus.m_mruPeer);
            return pdus;
        }
        #endregion

        #region PUT
        #region PUT .. hNsN
        [Test]
        public void put_hNsN()
        {
            ObexCreatedPdu retP = request_hNsN(ObexOpcode.Put);
            // Put with nothing to send keeps the 0x80 Final bit, giving 0x82.
            Assert.AreEqual(0x82, retP.Buffer[0]);
        }

        [Test]
        public void putNonFinal_hNsN()
        {
            ObexCreatedPdu retP = request_hNsN(ObexOpcode.PutNonFinal);
            // PutNonFinal is the same code without 0x80, and the factory leaves it cleared.
            Assert.AreEqual(0x02, retP.Buffer[0]);
        }
        public ObexCreatedPdu request_hNsN(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hNsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            return ret;
        }
        #endregion
        #region PUT .. hsN
        [Test]
        public void put_hsN()
        {
            ObexCreatedPdu retP = request_hsN(ObexOpcode.Put);
            Assert.AreEqual(0x82, retP.Buffer[0]);
        }

        [Test]
        public void putNonFinal_hsN()
        {
            ObexCreatedPdu retP = request_hsN(ObexOpcode.PutNonFinal);
            Assert.AreEqual(0x02, retP.Buffer[0]);
        }
        public ObexCreatedPdu request_hsN(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            // CreateRequest removes each header it writes from the given collection, which is why
            // the count is checked afterwards.
            Assert.AreEqual(0, headers.Count, "Should have used the given header");
            return ret;
        }
        #endregion
        #region PUT .. hTMsN
        [Test]
        public void put_hTMsN()
        {
            ObexCreatedPdu retP = request_hTMsN(ObexOpcode.Put);
            // Even for Put, the factory clears the Final bit when a header is left over, because
            // more PDUs must follow.
            Assert.AreEqual(0x02, retP.Buffer[0], "Couldn't hold all given headers, thus non-Final");
        }
        [Test]
        public void putNonFinal_hTMsN()
        {
            ObexCreatedPdu retP = request_hTMsN(ObexOpcode.PutNonFinal);
            Assert.AreEqual(0x02, retP.Buffer[0], "Couldn't hold all given headers, thus non-Final");
        }
        public ObexCreatedPdu request_hTMsN(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hTMsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            Assert.AreEqual(1, headers.Count, "Should have had space for one out of two of the headers");
            return ret;
        }
        #endregion
        #region PUT .. hNs
        [Test]
        public void put_hNs()
        {
            ObexCreatedPdu retP = request_hNs(ObexOpcode.Put);
            // The bit is cleared although all 20 stream bytes fit (40 − 3 − 3 = 34 bytes of room),
            // so body from a stream on its own makes a Put non-Final here.
            Assert.AreEqual(0x02, retP.Buffer[0], "Added from stream, thus non-Final");
        }

        [Test]
        public void putNonFinal_hNs()
        {
            ObexCreatedPdu retP = request_hNs(ObexOpcode.PutNonFinal);
            Assert.AreEqual(0x02, retP.Buffer[0], "Added from stream, thus non-Final");
        }
        public ObexCreatedPdu request_hNs(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hNs(out headers, out strm);
            long strmLength = strm.Length;
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            // The whole stream was consumed into this PDU, so BodyStreamLength equals the 20 bytes
            // read from the stream.
            Assert.AreEqual(strmLength, ret.BodyStreamLength);
            return ret;
        }
        #endregion
        #region PUT .. hs
        [Test]
        public void put_hs()
        {
            ObexCreatedPdu retP = request_hs(ObexOpcode.Put);
            Assert.AreEqual(0x02, retP.Buffer[0], "Added from stream, thus non-Final");
        }

        [Test]
        public void putNonFinal_hs()
        {
            ObexCreatedPdu retP = request_hs(ObexOpcode.PutNonFinal);
            Assert.AreEqual(0x02, retP.Buffer[0], "Added from stream, thus non-Final");
        }
        public ObexCreatedPdu request_hs(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hs(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            Assert.AreEqual(0, headers.Count);
            // Worked fit: 3 + 23 + 3 + 11 = 40, so the PDU fills SmallMru exactly and holds 11 of
            // the 20 body bytes.
            Assert.AreEqual(SmallMru, ret.Length);
            Assert.AreEqual(11, ret.BodyStreamLength);
            return ret;
        }
        #endregion
        #region PUT .. hTMs
        [Test]
        public void put_hTMs()
        {
            ObexCreatedPdu retP = request_hTMs(ObexOpcode.Put);
            Assert.AreEqual(0x02, retP.Buffer[0], "Couldn't hold all given headers, thus non-Final");
        }
        [Test]
        public void putNonFinal_hTMs()
        {
            ObexCreatedPdu retP = request_hTMs(ObexOpcode.PutNonFinal);
            Assert.AreEqual(0x02, retP.Buffer[0], "Couldn't hold all given headers, thus non-Final");
        }
        public ObexCreatedPdu request_hTMs(ObexOpcode opcode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hTMs(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateRequest(opcode, headers, strm);
            Assert.AreEqual(1, headers.Count, "Should have had space for one out of two of the headers");
            // Body writing starts only after every header has been written, so a header left over
            // means zero body bytes.
            Assert.AreEqual(0, ret.BodyStreamLength, "Should NOT append body if didn't write all headers");
            return ret;
        }
        #endregion
        #endregion

        #region CONNECT
        #region CONNECT .. hNsN
        [Test]
        public void connect_hNsN()
        {
            ObexCreatedPdu retP = request_hNsN(ObexOpcode.Connect);
            // Connect fits in one PDU here and stays 0x80.
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connectNonFinal_hNsN()
        {
            // (ObexOpcode)0 is Connect's 0x80 with the Final bit cleared, and CreateRequest
            // rejects it whatever it is asked to carry.
            ObexCreatedPdu retP = request_hNsN((ObexOpcode)0);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        #endregion
        #region CONNECT .. hsN
        [Test]
        public void connect_hsN()
        {
            ObexCreatedPdu retP = request_hsN(ObexOpcode.Connect);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connectNonFinal_hsN()
        {
            ObexCreatedPdu retP = request_hsN((ObexOpcode)0);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        #endregion
        #region CONNECT .. hTMsN
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connect_hTMsN()
        {
            ObexCreatedPdu retP = request_hTMsN(ObexOpcode.Connect);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connectNonFinal_hTMsN()
        {
            ObexCreatedPdu retP = request_hTMsN((ObexOpcode)0);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        #endregion
        #region CONNECT .. hNs
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connect_hNs()
        {
            ObexCreatedPdu retP = request_hNs(ObexOpcode.Connect);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connectNonFinal_hNs()
        {
            ObexCreatedPdu retP = request_hNs((ObexOpcode)0);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        #endregion
        #region CONNECT .. hs
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connect_hs()
        {
            ObexCreatedPdu retP = request_hs(ObexOpcode.Connect);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Given request Opcode must have Final bit set.")]
        public void connectNonFinal_hs()
        {
            ObexCreatedPdu retP = request_hs((ObexOpcode)0);
            Assert.AreEqual(0x80, retP.Buffer[0]);
        }
        #endregion
        #endregion
        #region Response PDUs

        #region Response .. ... hNsN
        /// <summary>
        /// Builds a response with false as the first argument, used unchanged by every response
        /// helper here.
        /// </summary>
        public ObexCreatedPdu response_hNsN(ObexResponseCode rspCode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hNsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateResponse(false, rspCode, headers, strm);
            return ret;
        }
        [Test]
        public void ok_hNsN()
        {
            ObexCreatedPdu retP = response_hNsN(ObexResponseCode.Success);
            // Success with the Final bit set is 0xA0.
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Response Code must have Final bit set.")]
        public void okNonFinal_hNsN()
        {
            // 0x20 is Success with the Final bit cleared, which CreateResponse rejects.
            ObexCreatedPdu retP = response_hNsN((ObexResponseCode)0x20);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }

        #endregion
        #region Response .. ... hsN
        public ObexCreatedPdu response_hsN(ObexResponseCode rspCode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateResponse(false, rspCode, headers, strm);
            Assert.AreEqual(0, headers.Count, "Should have used the given header");
            return ret;
        }
        [Test]
        public void ok_hsN()
        {
            ObexCreatedPdu retP = response_hsN(ObexResponseCode.Success);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Response Code must have Final bit set.")]
        public void okNonFinal_hsN()
        {
            ObexCreatedPdu retP = response_hsN((ObexResponseCode)0x20);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }

        #endregion
        #region Response .. ... hTMsN
        public ObexCreatedPdu response_hTMsN(ObexResponseCode rspCode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hTMsN(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateResponse(false, rspCode, headers, strm);
            Assert.AreEqual(1, headers.Count, "Should have had space for one out of two of the headers");
            return ret;
        }
        [Test]
        public void ok_hTMsN()
        {
            ObexCreatedPdu retP = response_hTMsN(ObexResponseCode.Success);
            // Unlike Put and Connect, a response keeps 0xA0 even with a header left over, and no
            // exception is thrown.
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Response Code must have Final bit set.")]
        public void okNonFinal_hTMsN()
        {
            ObexCreatedPdu retP = response_hTMsN((ObexResponseCode)0x20);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        #endregion
        #region Response .. ... hNs
        public ObexCreatedPdu response_hNs(ObexResponseCode rspCode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hNs(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateResponse(false, rspCode, headers, strm);
            return ret;
        }
        [Test]
        public void ok_hNs()
        {
            ObexCreatedPdu retP = response_hNs(ObexResponseCode.Success);
            // A stream does not clear the Final bit on a response, although for Put it does.
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Response Code must have Final bit set.")]
        public void okNonFinal_hNs()
        {
            ObexCreatedPdu retP = response_hNs((ObexResponseCode)0x20);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        #endregion
        #region Response .. ... hs
        public ObexCreatedPdu response_hs(ObexResponseCode rspCode)
        {
            ObexHeaderCollection headers;
            Stream strm;
            hs(out headers, out strm);
            ObexCreatedPdu ret = getPdusSmall().CreateResponse(false, rspCode, headers, strm);
            Assert.AreEqual(0, headers.Count);
            // As with request_hs, the header plus 11 body bytes fill the 40-byte limit exactly.
            Assert.AreEqual(SmallMru, ret.Length);
            return ret;
        }
        [Test]
        public void ok_hs()
        {
            ObexCreatedPdu retP = response_hs(ObexResponseCode.Success);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        [Test]
        [ExpectedException(typeof(System.Net.ProtocolViolationException), "Response Code must have Final bit set.")]
        public void okNonFinal_hs()
        {
            ObexCreatedPdu retP = response_hs((ObexResponseCode)0x20);
            Assert.AreEqual(0xA0, retP.Buffer[0]);
        }
        #endregion

        #endregion // Response PDUs
    }
}
