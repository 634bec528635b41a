/*
 * Checks how ObexPduFactory finds the length of an inbound PDU from its first three bytes, and how
 * many bytes after that PDU are left over in the buffer (ExtraLength). It also checks how it
 * builds the Connect byte block from its local MRU. ParseForLength and ParseResponse must both
 * throw ArgumentOutOfRangeException when the buffer is too short to hold the length field. Each
 * test builds its own factory through getPduF, so changing m_mruLocal in one test does not affect
 * the others.
 */
using System;

using NUnit.Framework;

using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
    /// <summary>
    /// <para>Test the ability to locate an inbound PDU, determine its length, 
    /// and extract it.</para>
    /// </summary>
    [TestFixture]
    class Test_Parse_extraLengthRequired_perPduLengthField
    {
        #region DoAll
        /// <summary>
        /// Calls each test directly, so NUnit's ExpectedException attribute has no effect here; the
        /// throwing cases are wrapped in Assert.Throws.
        /// </summary>
        public void doAll()
        {
            __MOVE____makeConnBytes();
            Assert.Throws<ArgumentOutOfRangeException>(zeroBytes);
            Assert.Throws<ArgumentOutOfRangeException>(zeroBytes_Parse);
            Assert.Throws<ArgumentOutOfRangeException>(oneBytes);
            Assert.Throws<ArgumentOutOfRangeException>(oneBytes_Parse);
            threeBytesExact();
            Assert.Throws<ArgumentOutOfRangeException>(twoBytesOneMissing);
            Assert.Throws<ArgumentOutOfRangeException>(twoBytesOneMissing_Parse);
            fourBytes1Extra();
            onethouBytes997Extra();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns a new factory for every call, built with 1024 as the size that MakeConnectBytes
        /// later writes out as m_mruLocal.
        /// </summary>
        private static ObexPduFactory getPduF()
        {
            ObexPduFactory pduFact = new ObexPduFactory(1024);
            return pduFact;
        }
        #endregion

        #region Tests
        [Test]
        public void __MOVE____makeConnBytes()
        {
            ObexPduFactory p = getPduF();
            byte[] pdu = p.MakeConnectBytes();
            // The last two bytes are m_mruLocal in big-endian order: 1024 is 0x0400, giving 4 then
            // 0.
            byte[] expected = new byte[] { 0x10, 0, 4, 0 };
            Assert.AreEqual(expected, pdu);

            p.m_mruLocal = 1023;
            pdu = p.MakeConnectBytes();
            // 1023 is 0x03FF, so the same two bytes become 3 and 0xFF, with the leading bytes
            // unchanged.
            expected = new byte[] { 0x10, 0, 3, 0xFF };
            Assert.AreEqual(expected, pdu);
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void zeroBytes()
        {
            // With an empty buffer there is no length field to read, so the length check fails.
            byte[] buffer = new byte[] { };
            // These starting values are always replaced, because both are passed as out arguments.
            int pduLength = 999999;
            int extraLength = 888888;
            getPduF().ParseForLength(buffer, buffer.Length, out pduLength, out extraLength);
            Assert.AreEqual(-3, pduLength, "extraLength");
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void zeroBytes_Parse()
        {
            byte[] buffer = new byte[] { };
            ObexParsedResponsePdu p = getPduF().ParseResponse(buffer, buffer.Length);
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void oneBytes()
        {
            // One byte holds only the code byte, and both bytes of the length field are absent.
            byte[] buffer = new byte[] { 0xA0 };
            int pduLength = 999999;
            int extraLength = 888888;
            getPduF().ParseForLength(buffer, buffer.Length, out pduLength, out extraLength);
            Assert.AreEqual(-2, pduLength, "extraLength");
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void oneBytes_Parse()
        {
            byte[] buffer = new byte[] { 0xA0 };
            ObexParsedResponsePdu p = getPduF().ParseResponse(buffer, buffer.Length);
        }


        [Test]
        public void threeBytesExact()
        {
            // The length field, bytes 1 and 2 in big-endian order, reads 3, which equals the
            // buffer length, so nothing is left over.
            byte[] buffer = new byte[] { 0xA0, 0x00, 3 };
            ObexParsedResponsePdu pdu = getPduF().ParseResponse(buffer, buffer.Length);
            Assert.AreEqual(0, pdu.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, pdu.ResponseCode);
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void twoBytesOneMissing()
        {
            // Two bytes hold only half of the length field, so the length still can't be read and
            // the call throws like the shorter cases.
            byte[] buffer = new byte[]{ 0x90, 0x00 };
            int pduLength = 999999;
            int extraLength = 888888;
            getPduF().ParseForLength(buffer, buffer.Length, out pduLength, out extraLength);
            Assert.AreEqual(-1, pduLength, "extraLength");
        }
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), "Parse PDU is longer than the input buffer.\nParameter name: length")]
        public void twoBytesOneMissing_Parse()
        {
            byte[] buffer = new byte[] { 0x90, 0x00 };
            getPduF().ParseResponse(buffer, buffer.Length);
        }

        [Test]
        public void fourBytes1Extra()
        {
            // The length field says 3 and the buffer holds 4, so ExtraLength is 4 − 3 = 1. The
            // trailing byte is counted but not parsed, and code 0x90 gives Continue.
            byte[] buffer = new byte[] { 0x90, 0x00, 3, 0x63 };
            ObexParsedResponsePdu pdu = getPduF().ParseResponse(buffer, buffer.Length);
            Assert.AreEqual(1, pdu.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Continue, pdu.ResponseCode);
        }

        [Test]
        public void onethouBytes997Extra()
        {
            // Only the first three bytes are set, declaring a 3-byte PDU; the remaining 1000 − 3 =
            // 997 zero bytes are reported as ExtraLength.
            byte[] buffer = new byte[1000];
            buffer[0] = 0xA0; buffer[1] = 0; buffer[2] = 3;
            ObexParsedResponsePdu pdu = getPduF().ParseResponse(buffer, buffer.Length);
            Assert.AreEqual(997, pdu.ExtraLength);
            Assert.AreEqual(ObexResponseCode.Success, pdu.ResponseCode);
        }
        #endregion
    }
}
