/*
 * Tests the client side of an OBEX PUT through ObexClientSession.PutFrom against a scripted peer.
 * Each test loads canned response PDUs into one MemoryStream and pairs it with a second
 * MemoryStream that captures every byte the session writes. It then runs PutFrom and compares the
 * captured request bytes with an expected array. The first fixture shrinks both MRUs to 16, so a
 * 60-byte body splits into six Body packets, and checks how Continue, Success and BadRequest
 * responses shape the traffic, and whether the same session can PUT again after a failed one. The
 * second fixture checks which values of the length argument give a 4-byte Length header, which
 * drop it, and which throw.
 */
using System;
using System.IO;
using NUnit.Framework;

using StreamEx = Obtario.TestsInfrastructure.PairOfStream;
using Dbg = System.Diagnostics.Debug;

namespace Obtario.Obex.Tests.Session
{
    #region PUT - Bad Responses and Retries

    /// <summary>
    /// Covers PUTs that finish normally over several packets and PUTs cut short by a BadRequest
    /// response. Each test builds a fresh session with one of the factories below.
    /// </summary>
    [TestFixture]
    public class Test_Session_Put___BadResponses
    {
        /// <summary>
        /// Builds a session with no underlying stream, using the same 4096 size as
        /// Factory_ObexSessionBig.
        /// </summary>
        public static ObexClientSession Factory_ObexSession()
        {
            return Factory_ObexSessionBig(null);
        }
        /// <summary>
        /// With a 4096-byte local MRU, each PUT in these tests fits a whole 10-byte body in a
        /// single 16-byte packet.
        /// </summary>
        public static ObexClientSession Factory_ObexSessionBig(Stream strm)
        {
            return new ObexClientSession(strm, 4096);
        }
        /// <summary>
        /// With local and peer MRU both at 16, a packet holds 3 bytes of opcode and length, 3 of
        /// Body header and 10 of data. Bodies are therefore sent 10 bytes at a time.
        /// </summary>
        public static ObexClientSession Factory_ObexSessionSmallBoth(Stream strm)
        {
            var oc = new ObexClientSession(strm, 16);
            // Both sides are set to 16 so that the chunking matches the 16-byte packets in
            // expectedRequests_Many.
            oc.PduFactory.PeerMru = 16;
            // Checks that the constructor's size argument became the local MRU. Debug.Assert only
            // runs in debug builds.
            Dbg.Assert(oc.PduFactory.LocalMru == 16);
            return oc;
        }


        /// <summary>
        /// Holds 60 bytes. The first run is 1 to 11 and each later run starts with 2 to 10, so cut
        /// into 10-byte chunks the first bytes are 1, 11, 21, 31, 41 and 51. That makes each chunk
        /// easy to pick out in the expected request arrays.
        /// </summary>
        static readonly byte[] body_Many = new byte[] {
            1,2,3,4,5,6,7,8,9, 10, 11,
            2,3,4,5,6,7,8,9,10, 21,
            2,3,4,5,6,7,8,9,10, 31,
            2,3,4,5,6,7,8,9,10, 41,
            2,3,4,5,6,7,8,9,10, 51,
            2,3,4,5,6,7,8,9,10
        };

        /// <summary>
        /// Eight requests: an empty opening PUT, then six non-final PUTs of 16 bytes (0x10), each
        /// with a 13-byte (0x0D) Body header carrying one 10-byte chunk. The last is a final PUT
        /// (0x82) whose only header is an empty End-of-Body (0x49, length 3).
        /// </summary>
        static readonly byte[] expectedRequests_Many = new byte[] {
            0x02, 0x00, 0x03, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x01,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x0B,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x15,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x1F,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x29,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x33,2,3,4,5,6,7,8,9,10,
            0x82, 0x00, 0x06, 0x49, 0x00, 0x03
        };

        /// <summary>
        /// One reply per request in expectedRequests_Many: seven Continue (0x90), then Success
        /// (0xA0) for the final packet.
        /// </summary>
        static readonly byte[] responses_Many_Good = new byte[] {
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03, 
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,   
            0xA0, 0x00, 0x03
        };
        /// <summary>
        /// Success is sent for every packet, including the non-final ones. The test that uses it
        /// expects the same eight requests, so the session must keep sending after a Success on a
        /// non-final packet.
        /// </summary>
        static readonly byte[] responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk = new byte[] {
            0xA0, 0x00, 0x03,
            0xA0, 0x00, 0x03,
            0xA0, 0x00, 0x03,
            0xA0, 0x00, 0x03,
            0xA0, 0x00, 0x03, 
            0xA0, 0x00, 0x03,
            0xA0, 0x00, 0x03,   
            0xA0, 0x00, 0x03
        };

        // Fail At 0 tests

        static readonly byte[] responses_Many_FailAt0 = new byte[] { // The first request fails
            0xC0, 0x00, 0x03,
        };

        /// <summary>
        /// BadRequest (0xC0) ends the first PutFrom after its opening packet. The next eight
        /// responses serve a second, complete PutFrom on the same session.
        /// </summary>
        static readonly byte[] responses_Many_FailAt0_ThenGood = new byte[] {
            0xC0, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03, 
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,   
            0xA0, 0x00, 0x03
        };
        /// <summary>
        /// The failed PUT contributes only its 3-byte opening packet, with no Abort and no further
        /// packets. The retry then repeats the whole sequence, starting from the chunk that begins
        /// with 0x01.
        /// </summary>
        static readonly byte[] expectedRequests_Many_FailAt0_ThenGood = new byte[] {
            0x02, 0x00, 0x03,   // 1st failed request
            0x02, 0x00, 0x03,   // 2nd successful request
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x01,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x0B,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x15,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x1F,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x29,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x33,2,3,4,5,6,7,8,9,10,
            0x82, 0x00, 0x06, 0x49, 0x00, 0x03
        };


        /// <summary>
        /// Continue answers the opening packet, then BadRequest answers the first Body packet.
        /// </summary>
        static readonly byte[] responses_Many_FailAt1 = new byte[] { 
            0x90, 0x00, 0x03, 
            0xC0, 0x00, 0x03    // The second request fails
        };

        /// <summary>
        /// Ten responses: two for the failed attempt and eight for a full retry.
        /// </summary>
        static readonly byte[] responses_Many_FailAt1_ThenGood = new byte[] {
            0x90, 0x00, 0x03,   
            0xC0, 0x00, 0x03,   // The second request fails
            0x90, 0x00, 0x03,   // And all the rest of the responses are identical to the 'Good' case:
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03,
            0x90, 0x00, 0x03, 
            0x90, 0x00, 0x03,   
            0x90, 0x00, 0x03,
            0xA0, 0x00, 0x03
        };

        /// <summary>
        /// Ten requests. First come the failed attempt's opening packet and its first Body packet
        /// (the chunk starting 0x01). Then the full eight-request sequence follows, starting over
        /// from the first chunk because the retry reads a new source stream.
        /// </summary>
        static readonly byte[] expectedRequests_Many_FailAt1_ThenGood = new byte[] {
            0x02, 0x00, 0x03,
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x01,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x03,
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D,
                0x01,2,3,4,5,6,7,8,9,10,
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x0B,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x15,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x1F,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x29,2,3,4,5,6,7,8,9,10, 
            0x02, 0x00, 0x10, 0x48, 0x00, 0x0D, 
                0x33,2,3,4,5,6,7,8,9,10,
            0x82, 0x00, 0x06, 0x49, 0x00, 0x03
        };



        /// <summary>
        /// The smallest multi-request PUT: a 10-byte body on a 4096-byte session still goes out as
        /// three requests. These are the opening packet, one Body packet and a final empty
        /// End-of-Body packet.
        /// </summary>
        [Test]
        public void putSimpleOne()
        {
            var srcBytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            var srcStream = new MemoryStream(srcBytes, false);

            var requestBytesCollected = new MemoryStream(64);

            // Three responses, one per request. Passing false makes the MemoryStream read-only.
            byte[] responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03, // MaxPduSize respond
                0x90, 0x00, 0x03, // Request up to Put response
                0xA0, 0x00, 0x03  // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            
            // The session reads from responseBytesStream and writes to requestBytesCollected,
            // which is the stream the final assertion inspects.
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionBig(simu);

            // No name is passed, and the expected bytes show that no Name header is sent.
            oc.PutFrom(srcStream, null);

            byte[] expectedRequestBytes = new byte[] 
            {
                0x02, 0x00, 0x03,     // OP Put
                0x02, 0x00, 0x10,     // OP Put, pktSz = 3+13
                    0x48, 0x00, 0x0D,  // Body, 3+10=13
                        1,2,3,4,5,6,7,8,9,10, 

                0x82, 0x00, 0x06, // OP Put, Final, dfn - an accurate empty put

                0x49, 0x00, 0x03  // sub-hdr
            };
            // GetBuffer returns the whole backing array, which can be longer than the data
            // written. The comparison is therefore limited to Length bytes.
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }

        /// <summary>
        /// Same exchange as putSimpleOne, but with a connection id set on the session first.
        /// </summary>
        [Test]
        public void putSimpleOne_wConnIdEtc()
        {
            var srcBytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            var srcStream = new MemoryStream(srcBytes, false);

            var requestBytesCollected = new MemoryStream(64);

            byte[] responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03, // MaxPduSize respond
                0x90, 0x00, 0x03, // Request up to Put response
                0xA0, 0x00, 0x03  // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionBig(simu);
            // Setting ConnectionId adds a ConnectionId header (0xCB plus a 4-byte value) to the
            // opening packet. The expected Body and final packets do not carry it.
            oc.ConnectionId = 0x7f;

            oc.PutFrom(srcStream, null);

            // The opening packet's length of 8 is 3 bytes of opcode and length plus 5 for the
            // ConnectionId header: the header id byte and 4 value bytes.
            byte[] expectedRequestBytes = new byte[] 
            {
                0x02, 0x00, 0x08,
                    0xCB, 0x00, 0x00, 0x00, 0x7F,   // ConnId

                0x02, 0x00, 0x10,     // OP Put, pktSz = 3+13
                    0x48, 0x00, 0x0D,  // Body, 3+10=13
                        1,2,3,4,5,6,7,8,9,10, 

                0x82, 0x00, 0x06, // OP Put, Final, dfn - an accurate empty put

                0x49, 0x00, 0x03  // sub-hdr
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }

        /// <summary>
        /// Name, type and length metadata all go in the opening packet, ahead of the body.
        /// </summary>
        [Test]
        public void putSimple_wNameTypeAndLength()
        {
            var srcBytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            var srcStream = new MemoryStream(srcBytes, false);

            var requestBytesCollected = new MemoryStream(64);

            byte[] responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03, // MaxPduSize respond
                0x90, 0x00, 0x03, // Request up to Put response
                0xA0, 0x00, 0x03  // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionBig(simu);

            // The arguments after the stream are name, MIME type and length, as the headers in
            // expectedRequestBytes show.
            oc.PutFrom(srcStream, "aa.txt", "text/plain", 10);

            // The Name header (0x01) is 3 + 14: the 6 characters of "aa.txt" plus a null, each as
            // two big-endian UTF-16 bytes. The Type header (0x42) is 3 + 11: the 10 ASCII bytes of
            // "text/plain" plus a null. The Length header (0xC3) is 5 bytes holding the value 10.
            byte[] expectedRequestBytes = new byte[] 
            {
                0x02, 0x00,  39,    //  3+17 + 14 + 5 

                0x01, 0x00, 17,      0x00,0x61, 0x00,0x61, 0x00,0x2E, 0x00,0x74,
                                     0x00,0x78, 0x00,0x74, 0x00,0x00, 
                0x42, 0x00, 14,      0x74,0x65,0x78,0x74,0x2F,0x70,0x6C,0x61,0x69,0x6E,0x00,
                0xC3, 0x00,0x00,0x00,0x0A, 

                0x02, 0x00, 0x10,     // OP Put, pktSz = 3+13
                    0x48, 0x00, 0x0D,  // Body, 3+10=13
                        1,2,3,4,5,6,7,8,9,10, 

                0x82, 0x00, 0x06, // OP Put, Final, dfn - an accurate empty put

                0x49, 0x00, 0x03  // sub-hdr
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }



        /// <summary>
        /// The body is larger than one packet and goes out in six 10-byte chunks, with the peer
        /// answering Continue until the final packet.
        /// </summary>
        [Test]
        public void putSimpleMany()
        {
            var srcStream = new MemoryStream(body_Many, false);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytesStream = new MemoryStream(responses_Many_Good, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            // The small factory is what limits each packet to 16 bytes and so forces the 60-byte
            // body to split.
            var oc = Factory_ObexSessionSmallBoth(simu);

            oc.PutFrom(srcStream, null);

            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many, collBytes, collLen);
        }

        /// <summary>
        /// Expects the same requests as putSimpleMany, even though the peer answers Success to
        /// every packet.
        /// </summary>
        [Test]
        public void putSimpleMany_MsftWirelessLinkResponsesAlwaysOk()
        {
            var srcStream = new MemoryStream(body_Many, false);
            var requestBytesCollected = new MemoryStream(64);

            // Only the response script differs from putSimpleMany; the body, factory and expected
            // requests are the same.
            var responseBytesStream = new MemoryStream(responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionSmallBoth(simu);

            oc.PutFrom(srcStream, null);

            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many, collBytes, collLen);
        }



        /// <summary>
        /// A BadRequest for the opening packet makes PutFrom throw ObexResponseException. NUnit
        /// checks the type and message through the attribute.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ObexResponseException),
            "Unexpected OBEX response code: 0xC0 (BadRequest)." )]
        public void putSimpleMany_FailAt0()
        {
            var srcStream = new MemoryStream(body_Many, false);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytesStream = new MemoryStream(responses_Many_FailAt0, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionSmallBoth(simu);
            oc.PutFrom(srcStream, null);
        }
        /// <summary>
        /// Checks that the same session object can run a complete PUT after a failed PutFrom. It
        /// also checks that the failure sent nothing beyond the rejected packet.
        /// </summary>
        [Test]
        public void putSimpleMany_FailAt0_ThenGood()
        {
            // We repeat with slightly more code co that we can chexk the rewtry happens.
            // Create a new OC
            var requestBytesCollected  = new MemoryStream(64);
            var responseBytesStream = new MemoryStream(responses_Many_FailAt0_ThenGood, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionSmallBoth(simu);
            // ... and make one request which fails:
            try {
                // Each attempt gets its own source stream, so the retry starts from the body's
                // first byte however much the failed attempt read.
                var srcStream1 = new MemoryStream(body_Many, false);
                oc.PutFrom(srcStream1, null);
                // Reached only if PutFrom returns normally, which turns a missing exception into a
                // test failure.
                Assert.Fail("Shoudl have thrown!");
            } catch (ObexResponseException exc) {
                Assert.AreEqual(exc.Message, 
                    "Unexpected OBEX response code: 0xC0 (BadRequest)."); 
            }

            // Post another request.  This one works.
            var srcStream = new MemoryStream(body_Many, false);
            // The session reads the eight remaining responses, so this PUT sees Continue seven
            // times and Success once.
            oc.PutFrom(srcStream, null);

            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            // The collected buffer holds the requests from both calls, so the expected array
            // covers the failed PUT and the retried one.
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many_FailAt0_ThenGood, collBytes, collLen);
        }




        /// <summary>
        /// BadRequest arrives for the first Body packet, after the opening packet got Continue.
        /// PutFrom throws the same exception as in putSimpleMany_FailAt0.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ObexResponseException),
            "Unexpected OBEX response code: 0xC0 (BadRequest)." )]
        public void putSimpleMany_FailAt1()
        {
            var srcStream = new MemoryStream(body_Many, false);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytesStream = new MemoryStream(responses_Many_FailAt1, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionSmallBoth(simu);

            oc.PutFrom(srcStream, null);
        }
        /// <summary>
        /// Like putSimpleMany_FailAt0_ThenGood, but the failure comes after one body chunk has
        /// already been sent.
        /// </summary>
        [Test]
        public void putSimpleMany_FailAt1_ThenGood()
        {
            // We repeat with slightly more code co that we can chexk the rewtry happens.
            // Create a new OC
            var requestBytesCollected  = new MemoryStream(64);
            var responseBytesStream = new MemoryStream(responses_Many_FailAt1_ThenGood, false);
            var simu = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Factory_ObexSessionSmallBoth(simu);
            // ... and make one request which fails:
            try {
                var srcStream1 = new MemoryStream(body_Many, false);
                // This attempt reads two responses before throwing, leaving the last eight in the
                // response stream for the retry.
                oc.PutFrom(srcStream1, null);
                Assert.Fail("Should have thrown!");
            } catch (ObexResponseException exc) {
                Assert.AreEqual(exc.Message, 
                    "Unexpected OBEX response code: 0xC0 (BadRequest)."); 
            }
            // Post another request.  This one works.
            var srcStream = new MemoryStream(body_Many, false);
            // The retry runs on the same session and resends the first chunk, as
            // expectedRequests_Many_FailAt1_ThenGood shows.
            oc.PutFrom(srcStream, null);

            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            // Both attempts' bytes are compared together, so a change in what a failed PUT sends
            // breaks this assertion as well.
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many_FailAt1_ThenGood, collBytes, collLen);
        }
    }


    /// <summary>
    /// Checks the Length header built from PutFrom's fourth argument. An empty source is used so
    /// that the only other traffic is the final End-of-Body packet.
    /// </summary>
    [TestFixture]
    public class Test_Session_Put_LengthMetadata
    {   // Put with a length value.
        /// <summary>
        /// Zero is a valid length and still produces a Length header.
        /// </summary>
        [Test]
        public void putLength0()
        {
            // With an empty source there is no Body packet, so the exchange is two requests and
            // two responses.
            var src = new MemoryStream(0);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytes = new byte[] 
            {
                0x90, 0x00, 0x03,   // MaxPduSize respond
                0xA0, 0x00, 0x03    // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            var bidi = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Test_Session_Put.Factory_ObexSessionBig(bidi);

            oc.PutFrom(src, null, null, 0);  

            // The opening packet's length of 8 is 3 bytes of opcode and length plus the 5-byte
            // Length header.
            var expectedRequestBytes = new byte[] 
            {
                    0x02, 0x00, 0x08,                       // OP Put
                        0xC3, 0x00, 0x00, 0x00, 0x00,        // Length:UInt=0

                    0x82, 0x00, 0x06, 0x49, 0x00, 0x03      // an accurate empty put
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }
        /// <summary>
        /// The top of the range is sent as four bytes of 0xFF.
        /// </summary>
        [Test]
        public void putLengthU32Max()
        {
            var src = new MemoryStream(0);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03,   // MaxPduSize respond
                0xA0, 0x00, 0x03    // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            var bidi = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Test_Session_Put.Factory_ObexSessionBig(bidi);

            // uint.MaxValue widens to long without change, and this is the largest value that
            // still produces a header.
            oc.PutFrom(src, null, null, uint.MaxValue);  

            var expectedRequestBytes = new byte[] 
            {
                    0x02, 0x00, 0x08,                       // OP Put
                        0xC3, 0xFF, 0xFF, 0xFF, 0xFF,        // Length:UInt=UInt.MaxValue

                    0x82, 0x00, 0x06, 0x49, 0x00, 0x03      // an accurate empty put
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }
        /// <summary>
        /// One above UInt32.MaxValue does not fit the 4-byte header. PutFrom still succeeds but
        /// leaves the header out, so the opening packet is only 3 bytes.
        /// </summary>
        [Test]

        public void putLengthU32MaxPlus1()
        {
            var src = new MemoryStream(0);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03,   // MaxPduSize respond
                0xA0, 0x00, 0x03    // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            var bidi = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Test_Session_Put.Factory_ObexSessionBig(bidi);

            // uint.MaxValue + 1L is computed as a long, 4294967296, so it does not wrap around to
            // 0 as an unsigned sum would.
            oc.PutFrom(src, null, null, uint.MaxValue+1L);

            var expectedRequestBytes = new byte[] 
            {
                0x02, 0x00, 0x03,                               // OP Put
                0x82, 0x00, 0x06, 0x49, 0x00, 0x03              // an accurate empty put
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }

        /// <summary>
        /// A length of -1 is accepted and, like the too-high value above, produces no Length
        /// header.
        /// </summary>
        [Test]
        public void putLengthNegative1()
        {
            var src = new MemoryStream(0);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03,   // MaxPduSize respond
                0xA0, 0x00, 0x03    // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            var bidi = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Test_Session_Put.Factory_ObexSessionBig(bidi);

            oc.PutFrom(src, null, null, -1L);   

            var expectedRequestBytes = new byte[] 
            {
                0x02, 0x00, 0x03,                               // OP Put
                0x82, 0x00, 0x06, 0x49, 0x00, 0x03              // an accurate empty put
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException naming the length parameter; NUnit compares the full
        /// message text.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException), 
"Must be in range 0 to UInt32.MaxValue, although higher values are currently discarded.\nParameter name: length")]
        public void putLengthNegative100()
        {
            var src = new MemoryStream(0);
            var requestBytesCollected = new MemoryStream(64);

            var responseBytes = new byte[] 
            { 
                0x90, 0x00, 0x03,   // MaxPduSize respond
                0xA0, 0x00, 0x03    // Put respond
            }; 
            var responseBytesStream = new MemoryStream(responseBytes, false);
            var bidi = new StreamEx(responseBytesStream, requestBytesCollected);
            var oc = Test_Session_Put.Factory_ObexSessionBig(bidi);

            // Compared with putLengthNegative1, this shows that -1 is treated as no length while
            // -100 is rejected.
            oc.PutFrom(src, null, null, -100L);   

            var expectedRequestBytes = new byte[] 
            {
                0x02, 0x00, 0x03,                               // OP Put
                0x82, 0x00, 0x06, 0x49, 0x00, 0x03              // an accurate empty put
            };
            var collBytes = requestBytesCollected.GetBuffer(); 
            var collLen = (int)requestBytesCollected.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequestBytes, collBytes, collLen);
        }
    }
    #endregion
}
