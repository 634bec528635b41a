/*
 * Checks that a bad length field in an OBEX response PDU is rejected with
 * ProtocolViolationException. The test either parses a byte array directly with a PduFactory or
 * reads the same bytes through a client session. Four fixed arrays each carry one bad value: the
 * PDU length, a byte-sequence header length, a string header length, and the Mru value of a
 * Connect response. The read-and-parse variants also check that the session consumed every byte of
 * the array even though parsing failed, so no part of the bad PDU is left on the stream.
 */
using System.Net;
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;

using ObexResponseCode = Obtario.Obex.Pdus.ObexResponseCode;
using ObexOpcode = Obtario.Obex.Pdus.ObexOpcode;
using ObexHeaderId = Obtario.Obex.Pdus.ObexHeaderId;
using ObexCreatedPdu = Obtario.Obex.Pdus.ObexCreatedPdu;
using ObexPduFactory = Obtario.Obex.Pdus.ObexPduFactory;
using ObexPduType = Obtario.Obex.Pdus.ObexPduType;
using ObexParsedResponsePdu = Obtario.Obex.Pdus.ObexParsedResponsePdu;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Parse_or_ReadPdu_BadLengthFields
    {
        /// <summary>
        /// The length field reads 0x0000, less than the three bytes the array holds, so it cannot
        /// even cover the PDU's own opcode and length.
        /// </summary>
        static readonly byte[] BadPduLenArray
            = new byte[] { 0x80, 0x00, 0x00 };
        /// <summary>
        /// The PDU length 0x0A matches the ten-byte array, but the header after it claims a length
        /// of 2, too short to cover its own id and two length bytes.
        /// </summary>
        static readonly byte[] BadByteseqLenArray
            = new byte[] { 0x80, 0x00, 0x0A, 0x49, 0x00, 0x02, 0x01, 0x02, 0x03, 0x04 };
        /// <summary>
        /// The PDU length is again correct at 10, but the string header (id 0x09) claims a length
        /// of 1, below the three bytes its id and length take.
        /// </summary>
        static readonly byte[] BadStringLenArray
            = new byte[] { 0x80, 0x00, 0x0A, 0x09, 0x00, 0x01, 0x00, 0x61, 0x00, 0x00 };
        /// <summary>
        /// A Connect response whose last two bytes give an Mru value of 0x0002, which
        /// ParseResponseToConnect rejects with the same length-field message.
        /// </summary>
        static readonly byte[] BadMruValueArray
            = new byte[] { 0xA0, 0x00, 0x07, 0x10, 0x00, 0x00, 0x02 };

        /// <summary>
        /// Both helpers use 4096 as the size argument, so the direct-parse and read-and-parse tests
        /// run with the same limit.
        /// </summary>
        private ObexPduFactory PdusFactory()
        {
            var factory = new ObexPduFactory(4096);
            return factory;
        }
        private ObexClientSession ConnFactory(byte[] pduArray)
        {
            // The stream is not writable, and any write to it would throw NotSupportedException.
            var strm = new MemoryStream(pduArray, false);
            var sess = new ObexClientSession(strm, 4096);
            return sess;
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badPduLengthField()
        {
            var pdusFactory = PdusFactory();
            pdusFactory.Parse(ObexPduType.Response, BadPduLenArray, BadPduLenArray.Length);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badPduLengthField_ReadAndParse()
        {
            var sess = ConnFactory(Test_Parse_or_ReadPdu_BadLengthFields.BadPduLenArray);
            CheckReadAndParse_andHasReadWholePdu(sess);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badByteseqLengthField()
        {
            var pdusFactory = PdusFactory();
            pdusFactory.Parse(ObexPduType.Response, BadByteseqLenArray, BadByteseqLenArray.Length);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badByteseqLengthField_ReadAndParse()
        {
            var sess = ConnFactory(Test_Parse_or_ReadPdu_BadLengthFields.BadByteseqLenArray);
            CheckReadAndParse_andHasReadWholePdu(sess);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badStringLengthField()
        {
            var pdusFactory = PdusFactory();
            pdusFactory.Parse(ObexPduType.Response, BadStringLenArray, BadStringLenArray.Length);
        }

        [Test]
        [ExpectedException(typeof(ProtocolViolationException), "Illegal length field value.")]
        public void badMruValueField()
        {
            var pdusFactory = PdusFactory();
            pdusFactory.ParseResponseToConnect(BadMruValueArray, BadMruValueArray.Length);
        }

        /// <summary>
        /// The finally block runs whether readResponse throws or not. When readResponse throws, the
        /// expected ProtocolViolationException still reaches NUnit, unless this assert fails and
        /// replaces it with an assertion failure.
        /// </summary>
        private void CheckReadAndParse_andHasReadWholePdu(ObexClientSession session)
        {
            try
            {
                ObexParsedResponsePdu resp = session.readResponse();
            }
            finally
            {
                // ReadByte returns -1 only at the end of the stream, so this proves the session
                // read the whole array, including bytes after the bad field.
                Assert.AreEqual(-1, session.Stream.ReadByte(), "Should have consumed all the bytes in the PDU array.");
            }
        }
    }
}
