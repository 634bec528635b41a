/*
 * Drives ObexClientSession.PutFrom against scripted server replies and checks the exact request
 * bytes it writes. Each test wraps a byte array of canned replies and an empty MemoryStream in a
 * PairOfStream. The session reads replies from the first stream, and its requests end up in the
 * second, which is then compared with an expected byte array. A PUT goes out as an opening packet
 * carrying only the optional connection id, name, type and length headers, then one packet per
 * body chunk, then a final packet with an empty EndOfBody header, with one reply consumed per
 * packet. The factories set the packet size limits that decide the chunking, and the failure tests
 * check which reply stops the exchange and that the session works again afterward.
 */
using System;
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;
namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_Put
    {
        /// <summary>
        /// Session with no transport stream and the same large packet limit as
        /// Factory_ObexSessionBig.
        /// </summary>
        public static ObexClientSession Factory_ObexSession()
        {
            return Factory_ObexSessionBig(null);
        }
        /// <summary>
        /// Local maximum packet size 0x1000 (4096) bytes, so each 10-byte test body fits in a
        /// single Body header.
        /// </summary>
        public static ObexClientSession Factory_ObexSessionBig(Stream strm)
        {
            return new ObexClientSession(strm, 0x1000);
        }
        /// <summary>
        /// Limits packets to 16 bytes, which forces chunking. A Put packet spends 3 bytes on opcode
        /// and length and 3 more on the Body header, leaving 10 body bytes per packet.
        /// </summary>
        public static ObexClientSession Factory_ObexSessionSmallBoth(Stream strm)
        {
            ObexClientSession sess = new ObexClientSession(strm, 16);
            // Both limits are set to 16 so the chunk size does not depend on any default; the
            // assert checks that the constructor's 16 became LocalMru.
            sess.PduFactory.PeerMru = 16;
            System.Diagnostics.Debug.Assert(sess.PduFactory.LocalMru == 16);
            return sess;
        }

        /// <summary>
        /// 60 bytes in six rows of ten. Each row starts with a distinct value (1, 11, 21, ...), so
        /// a misplaced or repeated chunk shows up in the comparison.
        /// </summary>
        private static readonly byte[] body_Many = new byte[] {
            1,2,3,4,5,6,7,8,9,10,
            11,2,3,4,5,6,7,8,9,10,
            21,2,3,4,5,6,7,8,9,10,
            31,2,3,4,5,6,7,8,9,10,
            41,2,3,4,5,6,7,8,9,10,
            51,2,3,4,5,6,7,8,9,10,
        };

        /// <summary>
        /// Requests for body_Many with 16-byte packets: an empty opening Put (length 3), six
        /// 16-byte Puts each holding a 13-byte Body header (3 + 10 data bytes), and a final 6-byte
        /// Put_OrDone with an empty 3-byte EndOfBody, 105 bytes in all. Lengths are two bytes, high
        /// byte first, and include their own 3-byte prefix.
        /// </summary>
        private static readonly byte[] expectedRequests_Many = new byte[] {
            (byte)ObexOpCode.Put, 0, 3,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 11,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 21,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 31,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 41,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 51,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put_OrDone, 0, 6,
                (byte)ObexHeaderId.EndOfBody, 0, 3,
        };

        /// <summary>
        /// One reply per request: Continue for the opening packet and the six body packets, then Ok
        /// for the final one, eight in all.
        /// </summary>
        private static readonly byte[] responses_Many_Good = new byte[] {
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
        };

        /// <summary>
        /// Same eight replies, but all Ok. The tests expect identical requests, so PutFrom must
        /// keep sending when a non-final packet is answered Ok instead of Continue.
        /// </summary>
        private static readonly byte[] responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk = new byte[] {
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
        };

        /// <summary>
        /// A single BadRequest reply to the opening packet; no further replies exist, so the
        /// session must stop after it.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt0 = new byte[] {
            (byte)ObexRcAndFinal.BadRequest_Final, 0, 3,
        };
        /// <summary>
        /// The BadRequest that ends the first call, followed by a full good script for a second
        /// PutFrom on the same session.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt0_ThenGood = new byte[] {
            (byte)ObexRcAndFinal.BadRequest_Final, 0, 3,

            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.Ok_Final, 0, 3,
        };
        /// <summary>
        /// The failed call wrote only the 3-byte opening Put. The second call repeats the whole
        /// expectedRequests_Many sequence, starting again at body byte 1.
        /// </summary>
        private static readonly byte[] expectedRequests_Many_FailAt0_ThenGood = new byte[] {
            (byte)ObexOpCode.Put, 0, 3,

            (byte)ObexOpCode.Put, 0, 3,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 11,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 21,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 31,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 41,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put, 0, 16,
                (byte)ObexHeaderId.Body, 0, 13, 51,2,3,4,5,6,7,8,9,10,
            (byte)ObexOpCode.Put_OrDone, 0, 6,
                (byte)ObexHeaderId.EndOfBody, 0, 3,
        };

        /// <summary>
        /// Continue for the opening packet, then BadRequest for the first body packet.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt1 = new byte[] {
            (byte)ObexRcAndFinal.Continue_Final, 0, 3,
            (byte)ObexRcAndFinal.BadRequest_Final, 0, 3,
        };

        [Test]
        public void putSimpleOne()
        {
            byte[] sendbufBytes = new byte[]{
                    1,2,3,4,5,6,7,8,9,10,
                };
            MemoryStream sendBuf = new MemoryStream(
                    sendbufBytes, false);

            MemoryStream recvBytes = new MemoryStream(
                    64   // I know I want <64 bytes transferred.
                    );

            // Three replies suffice: one each for the opening packet, the single body packet and
            // the final packet.
            byte[] respsBytes = new byte[]{
                (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            };
            MemoryStream respsBuf = new MemoryStream(
                    respsBytes, false);

            // Replies are read from respsBuf, and the session's requests are written into
            // recvBytes.
            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionBig(p);

            // A null second argument adds no header, so the opening Put is only its 3-byte opcode
            // and length.
            cs.PutFrom(sendBuf, null);

            byte[] respsBytesExpected = new byte[] {
                    (byte)ObexOpCode.Put, 0, 3,
                    (byte)ObexOpCode.Put, 0, 16,
                    (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
                    (byte)ObexOpCode.Put_OrDone, 0, 6,
                    (byte)ObexHeaderId.EndOfBody, 0, 3,
                };
            // GetBuffer returns the whole backing array, which can be longer than the data
            // written, so the written length is passed along with it.
            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    respsBytesExpected,
                    respsBytesActual, respsBytesActualLen);
        }

        [Test]
        public void putSimpleOne_wConnId()
        {
            byte[] sendbufBytes = new byte[]{
                    1,2,3,4,5,6,7,8,9,10,
                };
            MemoryStream sendBuf = new MemoryStream(
                    sendbufBytes, false);

            MemoryStream recvBytes = new MemoryStream(
                    64   // I know I want <64 bytes transferred.
                    );

            byte[] respsBytes = new byte[]{
                (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            };
            MemoryStream respsBuf = new MemoryStream(
                    respsBytes, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionBig(p);
            // The id appears only in the opening Put, as a 5-byte ConnId header (id plus four
            // bytes, high byte first), making that packet 8 bytes; the body and final packets
            // carry none.
            cs.ConnectionId = 127;

            cs.PutFrom(sendBuf, null);

            byte[] respsBytesExpected = new byte[] {
                    (byte)ObexOpCode.Put, 0, 8,
                        (byte)ObexHeaderId.ConnId, 0, 0, 0, 127,
                    (byte)ObexOpCode.Put, 0, 16,
                        (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
                    (byte)ObexOpCode.Put_OrDone, 0, 6,
                        (byte)ObexHeaderId.EndOfBody, 0, 3,
                };
            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    respsBytesExpected,
                    respsBytesActual, respsBytesActualLen);
        }

        [Test]
        public void putSimple_wNameTypeAndLength()
        {
            byte[] sendbufBytes = new byte[]{
                    1,2,3,4,5,6,7,8,9,10,
                };
            MemoryStream sendBuf = new MemoryStream(
                    sendbufBytes, false);

            MemoryStream recvBytes = new MemoryStream(
                    64   // I know I want <64 bytes transferred.
                    );

            byte[] respsBytes = new byte[]{
                (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            };
            MemoryStream respsBuf = new MemoryStream(
                    respsBytes, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionBig(p);

            // Name, type and length headers all go into the opening packet, before any body
            // packet.
            cs.PutFrom(sendBuf, "aa.txt", "text/plain", sendbufBytes.Length);

            // Opening packet size 39 = 3 + Name 17 + Type 14 + Length 5. Name is 3 + "aa.txt" as
            // UTF-16 high byte first with a two-byte null (7 × 2 = 14). Type is 3 + ten ASCII
            // characters and a null. Length is the id and four bytes holding 10.
            byte[] respsBytesExpected = new byte[] {
                    (byte)ObexOpCode.Put, 0, 39,
                        (byte)ObexHeaderId.Name, 0, 17, 0,(byte)'a',0,(byte)'a',0,(byte)'.', 0,(byte)'t',0,(byte)'x',0,(byte)'t',0,0,
                        (byte)ObexHeaderId.Type, 0, 14, (byte)'t',(byte)'e',(byte)'x',(byte)'t',(byte)'/',(byte)'p',(byte)'l',(byte)'a',(byte)'i',(byte)'n',0,
                        (byte)ObexHeaderId.Length_4B, 0,0,0,10,
                    (byte)ObexOpCode.Put, 0, 16,
                        (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
                    (byte)ObexOpCode.Put_OrDone, 0, 6,
                        (byte)ObexHeaderId.EndOfBody, 0, 3,
                };
            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    respsBytesExpected,
                    respsBytesActual, respsBytesActualLen);
        }

        [Test]
        public void putSimple_wNameAndType()
        {
            byte[] sendbufBytes = new byte[]{
                    1,2,3,4,5,6,7,8,9,10,
                };
            MemoryStream sendBuf = new MemoryStream(
                    sendbufBytes, false);

            MemoryStream recvBytes = new MemoryStream(
                    64   // I know I want <64 bytes transferred.
                    );

            byte[] respsBytes = new byte[]{
                (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Continue_Final, 0, 3,
                    (byte)ObexRcAndFinal.Ok_Final, 0, 3,
            };
            MemoryStream respsBuf = new MemoryStream(
                    respsBytes, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionBig(p);

            cs.PutFrom(sendBuf, "aa.txt", "text/plain");

            // Without the length argument no Length header is sent, so the opening packet is 39 −
            // 5 = 34 bytes.
            byte[] respsBytesExpected = new byte[] {
                    (byte)ObexOpCode.Put, 0, 34,
                        (byte)ObexHeaderId.Name, 0, 17, 0,(byte)'a',0,(byte)'a',0,(byte)'.', 0,(byte)'t',0,(byte)'x',0,(byte)'t',0,0,
                        (byte)ObexHeaderId.Type, 0, 14, (byte)'t',(byte)'e',(byte)'x',(byte)'t',(byte)'/',(byte)'p',(byte)'l',(byte)'a',(byte)'i',(byte)'n',0,
                    (byte)ObexOpCode.Put, 0, 16,
                        (byte)ObexHeaderId.Body, 0, 13, 1,2,3,4,5,6,7,8,9,10,
                    (byte)ObexOpCode.Put_OrDone, 0, 6,
                        (byte)ObexHeaderId.EndOfBody, 0, 3,
                };
            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    respsBytesExpected,
                    respsBytesActual, respsBytesActualLen);
        }

        [Test]
        public void putSimpleMany()
        {
            MemoryStream sendBuf = new MemoryStream(
                    body_Many, false);

            MemoryStream recvBytes = new MemoryStream(
                    64
                    );

            MemoryStream respsBuf = new MemoryStream(
                    responses_Many_Good, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            // The 16-byte limits split body_Many into six 10-byte Body headers.
            ObexClientSession cs = Factory_ObexSessionSmallBoth(p);

            cs.PutFrom(sendBuf, null);

            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            // The 105 written bytes exceed the 64-byte starting capacity, so the MemoryStream
            // grows, and only its written length is compared.
            Tests_Values.Assert_AreEqual_Buffer(
                    expectedRequests_Many,
                    respsBytesActual, respsBytesActualLen);


            // ToArray copies the whole contents whatever the position, confirming the read-only
            // source body is unchanged.
            respsBytesActual = sendBuf.ToArray();
            Assert.AreEqual(
                    body_Many,
                    respsBytesActual);
        }

        [Test]
        public void putSimpleMany_MsftWirelessLinkResponsesAlwaysOk()
        {
            MemoryStream sendBuf = new MemoryStream(
                    body_Many, false);

            MemoryStream recvBytes = new MemoryStream(
                    64
                    );

            MemoryStream respsBuf = new MemoryStream(
                    responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionSmallBoth(p);

            cs.PutFrom(sendBuf, null);

            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    expectedRequests_Many,
                    respsBytesActual, respsBytesActualLen);


            respsBytesActual = sendBuf.ToArray();
            Assert.AreEqual(
                    body_Many,
                    respsBytesActual);
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xC0 (BadRequest).")]
        public void putSimpleMany_FailAt0()
        {
            MemoryStream sendBuf = new MemoryStream(
                    body_Many, false);

            MemoryStream recvBytes = new MemoryStream(
                    64
                    );

            MemoryStream respsBuf = new MemoryStream(
                    responses_Many_FailAt0, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionSmallBoth(p);

            // The first reply is BadRequest, so PutFrom throws ObexResponseException, whose
            // message names the response code.
            cs.PutFrom(sendBuf, null);
        }

        [Test]
        public void putSimpleMany_FailAt0_ThenGood()
        {
            MemoryStream sendBuf = new MemoryStream(
                    body_Many, false);

            MemoryStream recvBytes = new MemoryStream(
                    64
                    );

            MemoryStream respsBuf = new MemoryStream(
                    responses_Many_FailAt0_ThenGood, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionSmallBoth(p);

            // A try/catch is used instead of ExpectedException so the test can go on after
            // checking the first call's exception and message.
            try
            {
                cs.PutFrom(sendBuf, null);
                Assert.Fail("Shoudl have thrown!");
            }
            catch (ObexResponseException ex)
            {
                Assert.AreEqual(ex.Message,
                    "Unexpected OBEX response code: 0xC0 (BadRequest).");
            }

            
            // Reuses the same session and sendBuf. The expected requests show this call sends the
            // body from its first byte, and recvBytes now holds the output of both calls.
            cs.PutFrom(sendBuf, null);

            byte[] respsBytesActual = recvBytes.GetBuffer();
            int respsBytesActualLen = (int)recvBytes.Length;
            Tests_Values.Assert_AreEqual_Buffer(
                    expectedRequests_Many_FailAt0_ThenGood,
                    respsBytesActual, respsBytesActualLen);


            respsBytesActual = sendBuf.ToArray();
            Assert.AreEqual(
                    body_Many,
                    respsBytesActual);
        }

        [Test]
        [ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xC0 (BadRequest).")]
        public void putSimpleMany_FailAt1()
        {
            MemoryStream sendBuf = new MemoryStream(
                    body_Many, false);

            MemoryStream recvBytes = new MemoryStream(
                    64
                    );

            MemoryStream respsBuf = new MemoryStream(
                    responses_Many_FailAt1, false);

            PairOfStream p = new PairOfStream(
                    respsBuf,
                    recvBytes
                    );

            ObexClientSession cs = Factory_ObexSessionSmallBoth(p);

            // The opening packet is accepted, the first body packet is refused, and the exception
            // comes out of PutFrom.
            cs.PutFrom(sendBuf, null);
        }
    }
}
