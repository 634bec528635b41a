/*
 * Checks the bytes a client session sends for a Delete request, through OcsWithDelete, a subclass
 * of ObexClientSession. Each test feeds back a single three-byte OK response and compares the
 * captured request in four cases: no headers, only a Connection Id header, a Connection Id plus a
 * Name header, and a header set with a Body header, which Delete rejects with ArgumentException.
 */
using System;
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;
//
using ObexResponseCode = Obtario.Obex.Pdus.ObexResponseCode;
using ObexOpcode = Obtario.Obex.Pdus.ObexOpcode;
using ObexHeaderId = Obtario.Obex.Pdus.ObexHeaderId;
using ObexCreatedPdu = Obtario.Obex.Pdus.ObexCreatedPdu;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_Delete___withAlsoDerived
    {

        /// <summary>
        /// A null header collection yields the bare request: opcode 0x82, length 3, no headers.
        /// </summary>
        [Test]
        public void noMetadata()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream strmIn;
            respOkBuf = new byte[3] { 0xA0, 0x00, 0x03 };
            strmIn = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(strmIn, bufstrmMainIn);
            var obexSess = new OcsWithDelete(pairStreams, 0xffff);
            //
            obexSess.Delete((ObexHeaderCollection)null);
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x82, 0x00, 0x03 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
        }

        [Test]
        public void justConnId()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream strmIn;
            respOkBuf = new byte[3] { 0xA0, 0x00, 0x03 };
            strmIn = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(strmIn, bufstrmMainIn);
            // With ConnectionId set, the request gains a Connection Id header (0xCB) holding 0x7F
            // as four big-endian bytes, so it grows to 3 + 5 = 8 bytes.
            var obexSess = new OcsWithDelete(pairStreams, 0xffff)
            {
                ConnectionId = 0x7F,
            };
            //
            obexSess.Delete((ObexHeaderCollection)null);
            //
            byte[] expected; byte[] observed; int observedLength;
            expected = new byte[] { 0x82, 0x00, 0x08, 0xCB, 0x00, 0x00, 0x00, 0x7F };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
        }

        [Test]
        public void withNameAndConnId()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream strmIn;
            respOkBuf = new byte[3] { 0xA0, 0x00, 0x03 };
            strmIn = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(strmIn, bufstrmMainIn);
            var obexSess = new OcsWithDelete(pairStreams, 0xffff)
            {
                ConnectionId = 0x7F,
            };
            //
            obexSess.Delete("abc");
            //
            byte[] expected; byte[] observed; int observedLength;
            // The total 0x13 = 19 is a 3-byte prefix, a 5-byte Connection Id header, and an
            // 11-byte Name header (0x01, length 0x0B). The Name header is 3 + 6 bytes of "abc" in
            // big-endian UTF-16 + a 2-byte null terminator. The Connection Id header is written
            // before the Name header.
            expected = new byte[] { 0x82, 0x00, 0x13,  0xCB, 0x00, 0x00, 0x00, 0x7F,
                0x01, 0x00, 0x0B, 0x00, 0x61, 0x00, 0x62, 0x00, 0x63, 0x00, 0x00 };
            observed = bufstrmMainIn.GetBuffer();
            observedLength = (int)bufstrmMainIn.Length;
            Tests_Values.Assert_AreEqual_Buffer(expected, observed, observedLength);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Delete operation must have no body headers.")]
        public void withNameAndBodyHeaders()
        {
            var bufstrmMainIn = new MemoryStream(64);
            byte[] respOkBuf; MemoryStream strmIn;
            respOkBuf = new byte[3] { 0xA0, 0x00, 0x03 };
            strmIn = new MemoryStream(respOkBuf, false);
            PairOfStream pairStreams = new PairOfStream(strmIn, bufstrmMainIn);
            var obexSess = new OcsWithDelete(pairStreams, 0xffff);
            //
            var headers = new ObexHeaderCollection();
            headers.Add(ObexHeaderId.Name, "abc");
            // The Body header alone makes this collection invalid for Delete, even though it also
            // carries a valid Name.
            headers.Add(ObexHeaderId.Body, new byte[] { 1, 2, 3 });
            obexSess.Delete(headers);
            //
            Assert.Fail("should have thrown!");
        }

        //--------------------

        class OcsWithDelete : ObexClientSession
        {
            public OcsWithDelete(Stream stream, int bufferSize)
                : base(stream, bufferSize) { }

            /// <summary>
            /// Rejects a null or empty name, then wraps the name in a fresh Name header collection
            /// and passes it to Delete.
            /// </summary>
            public void MyDelete(string name)
            {
                if (name == null || name.Length == 0) throw new ArgumentNullException("name", "Name header must be non-null and not empty.");
                var headers = new ObexHeaderCollection();
                headers.Add(ObexHeaderId.Name, name);
                Delete(headers);
            }

            public void MyDelete(ObexHeaderCollection headers)
            {
                // A null collection passes this check and goes on to AddConnectionIdIf. Only Body
                // and EndOfBody headers are refused.
                if (headers != null && (headers.Contains(ObexHeaderId.Body) || headers.Contains(ObexHeaderId.EndOfBody)))
                {
                    throw new ArgumentException(ExMsg_DeleteMustNotBodiesHeader);
                }
                // The result is reassigned, so the request is built from whatever collection
                // AddConnectionIdIf returns.
                headers = AddConnectionIdIf(headers);
                var reqPdu = PduFactory.CreateRequest(ObexOpcode.Delete, headers);
                // OK is the response code WriteOneReadOneResponseIs is told to expect for the one
                // response it reads.
                WriteOneReadOneResponseIs(reqPdu, ObexResponseCode.OK);
            }

        }//class
    }//class
}
