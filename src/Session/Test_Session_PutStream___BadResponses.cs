/*
 * Drives ObexClientSession's Put path over in-memory streams: each test queues the peer's response
 * packets in a read-only MemoryStream, lets the session write its request packets into a second
 * MemoryStream, and compares those written bytes with an expected OBEX byte sequence. In every
 * expected sequence here a Put opens with a 0x02 request packet holding only session headers,
 * sends body chunks in further 0x02 packets, and ends with a final 0x82 packet carrying an empty
 * End-of-Body header (0x49). Each request consumes one response. The bad-response cases put a 0xC0
 * Bad Request at the opening packet, the first body packet or the final packet and check that an
 * ObexResponseException with the matching message surfaces. The ThenGood variants then run a
 * second Put on the same session and check that it starts again from a fresh opening packet.
 */
using System.IO;
using Obtario.TestsInfrastructure;
using NUnit.Framework;
using System.Diagnostics;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture()]
    public class Test_Session_PutStream___BadResponses
    {
        #region Handy Factorories for ObexSession
        /// <summary>
        /// Builds a full-size session with no stream attached, by passing null on to
        /// Factory_ObexSessionBig.
        /// </summary>
        public static ObexClientSession Factory_ObexSession()
        {
            return Factory_ObexSessionBig(null);
        }
        // for when you want a regular full sized ObexSession
        // but you will handle passing in a Stream later
        public static ObexClientSession Factory_ObexSessionBig(Stream strm)
        {
            // 4096 is far larger than any packet these tests send, so a 10-byte body goes out in a
            // single body packet.
            return new ObexClientSession(strm, 4096);
        }

        public static ObexClientSession Factory_ObexSessionSmallBoth(Stream strm)
        {
            // the negotiated MRU and MTU are both the smaller one
            ObexClientSession session = new ObexClientSession(strm, 16);
            // Capping the peer's MRU at 16 limits every outgoing packet to 16 bytes: 3 bytes of
            // packet header plus a 3-byte Body header leave 10 data bytes, so the 60-byte Many
            // body is split into six body packets.
            session.PduFactory.PeerMru = 16;
            // Debug.Assert runs only in debug builds; it checks that the constructor's size
            // argument became LocalMru.
            Debug.Assert(session.PduFactory.LocalMru == 16);
            return session;
        }
        #endregion

        [Test]
        public void putSimpleOne()
        {
            byte[] data = { 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8, 0x9, 0xa };
            MemoryStream outwards = new MemoryStream(64);

            // One response per request packet: 0x90 Continue for the opening and body packets, and
            // 0xA0 Success for the final packet.
            byte[] responses = {
				0x90,  0, 3,
				0x90,  0, 3,
				0xA0,  0, 3,
			};
            // Read-only, so the session can only consume the queued responses from it.
            MemoryStream inwards = new MemoryStream(responses, false);

            // The session reads responses from inwards and writes its requests to outwards, which
            // is the stream checked at the end.
            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionBig(pair);
            // With a null name, the opening packet carries no headers and is just the 3-byte
            // packet header.
            ObexPutStream strm = session.Put(null);
            strm.Write(data, 0, data.Length);
            strm.Close();

            // Breakdown: opening packet of length 3; body packet of 16 = 3 + Body header 0x48 of
            // 13 (3 + 10 data bytes); final 0x82 packet of 6 = 3 + empty End-of-Body header of 3.
            byte[] expectedOutwards = {
				0x02, 0, 3,
				0x02, 0, 16, // length
					0x48, 0, 13,
						1,2,3,4,5,6,7,8,9,10,
				0x82, 0, 6,
					0x49, 0, 3,
			};
            // GetBuffer returns the whole backing array, which can be longer than what was
            // written, so the written length is passed separately.
            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedOutwards, bufOut, lenOut);
        }

        [Test]
        public void putSimpleOne_wConnId()
        {
            byte[] data = { 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8, 0x9, 0xa };
            MemoryStream outwards = new MemoryStream(64);

            byte[] responses = {
				0x90,  0, 3,
				0x90,  0, 3,
				0xA0,  0, 3,
			};
            MemoryStream inwards = new MemoryStream(responses, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionBig(pair);
            // Set before Put so that the opening packet includes the Connection Id header.
            session.ConnectionId = 0x7f;
            ObexPutStream strm = session.Put(null);
            strm.Write(data, 0, data.Length);
            strm.Close();

            // The opening packet grows to 8 = 3 + 5-byte Connection Id header (0xCB plus a
            // four-byte big-endian value). The later packets carry no Connection Id.
            byte[] expectedOutwards = {
				0x02, 0, 8, // length
					0xcb, 0x00, 0x00, 0x00, 0x7f, // connid
				0x02, 0, 16, // length
					0x48, 0, 13,
						1,2,3,4,5,6,7,8,9,10,
				0x82, 0, 6,
					0x49, 0, 3,
			};
            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedOutwards, bufOut, lenOut);
        }

        [Test]
        public void putSimple_wNameTypeAndLength()
        {
            byte[] data = { 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8, 0x9, 0xa };
            MemoryStream outwards = new MemoryStream(64);

            byte[] responses = {
				0x90,  0, 3,
				0x90,  0, 3,
				0xA0,  0, 3,
			};
            MemoryStream inwards = new MemoryStream(responses, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionBig(pair);
            // Name, type and declared length all go into the opening packet, ahead of any body
            // data.
            ObexPutStream strm = session.Put("aa.txt", "text/plain", 10);
            strm.Write(data, 0, data.Length);
            strm.Close();

            // Opening length 39 = 3 + Name header 17 (3 + the six characters as 12 bytes of
            // big-endian UTF-16 + a 2-byte null) + Type header 14 (3 + 10 ASCII bytes + a null) +
            // Length header 5 (0xC3 and the 32-bit value 10).
            byte[] expectedOutwards = {
				0x02, 0, 39, // length
					0x01, 0x00, 0x11,
						0x00, 0x61, 0x00, 0x61, 0x00, 0x2e, 0x00, 0x74, 0x00, 0x78, 0x00, 0x74, 0x00, 0x00,
					0x42, 0x00, 14,
						0x74, 0x65, 0x78, 0x74, 0x2f, 0x70, 0x6c, 0x61, 0x69, 0x6e, 0x00,
					0xC3, 0, 0, 0, 0xa, // length
				0x02, 0, 16, // length
					0x48, 0, 13,
						1,2,3,4,5,6,7,8,9,10,
				0x82, 0, 6,
					0x49, 0, 3,
			};
            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedOutwards, bufOut, lenOut);
        }

        #region Many
        /// <summary>
        /// 60 bytes, with the first byte of each ten-byte group different, so a chunk sent out of
        /// place shows up in the buffer comparison.
        /// </summary>
        private static readonly byte[] body_Many = {
			1,2,3,4,5,6,7,8,9,10,
			11,2,3,4,5,6,7,8,9,10,
			21,2,3,4,5,6,7,8,9,10,
			31,2,3,4,5,6,7,8,9,10,
			41,2,3,4,5,6,7,8,9,10,
			51,2,3,4,5,6,7,8,9,10
		};
        /// <summary>
        /// The same 60 bytes behind five marker bytes, used to check that Write honours its offset
        /// argument.
        /// </summary>
        private static readonly byte[] body_Many_offsetBy5 = {
			0xff,0xfe,0xfd,0xfc,0xfb,
			1,2,3,4,5,6,7,8,9,10,
			11,2,3,4,5,6,7,8,9,10,
			21,2,3,4,5,6,7,8,9,10,
			31,2,3,4,5,6,7,8,9,10,
			41,2,3,4,5,6,7,8,9,10,
			51,2,3,4,5,6,7,8,9,10
		};
        /// <summary>
        /// Opening packet, six 16-byte body packets of ten data bytes each, then the final packet.
        /// Both good-response tests expect this same output.
        /// </summary>
        private static readonly byte[] expectedRequests_Many = {
			0x02,  0, 3,
			0x02,  0, 16, // length
				0x48, 0, 13, // body
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					11,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					21,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					31,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					41,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					51,2,3,4,5,6,7,8,9,10,
				0x82,  0, 6,
					0x49, 0, 3,
		};

        /// <summary>
        /// Eight responses: one for the opening packet, six for the body packets and Success for
        /// the final packet.
        /// </summary>
        private static readonly byte[] responses_Many_Good = {
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0xA0, 0, 3,
		};
        /// <summary>
        /// Every response is Success, even for non-final packets. The expected output is unchanged,
        /// so the session must keep sending body packets when Success arrives early.
        /// </summary>
        private static readonly byte[] responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk = {
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
			0xA0, 0, 3,
		};
        #region FailAt0
        /// <summary>
        /// A single Bad Request that answers the opening packet.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt0 = {
			0xc0,  0, 3
		};
        /// <summary>
        /// After the rejection, the remaining eight responses serve the second, complete Put.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt0_ThenGood = {
			0xc0,  0, 3,
			0x90,  0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0xA0, 0, 3,
		};
        /// <summary>
        /// The rejected Put writes nothing beyond its opening packet before the retry's packets
        /// begin.
        /// </summary>
        private static readonly byte[] expectedRequests_Many_FailAt0_ThenGood = {
			0x02,  0, 3, // rejected initial packet
			0x02,  0, 3, // accepted initial packet
			0x02,  0, 16, // length
				0x48, 0, 13, // body
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					11,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					21,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					31,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					41,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					51,2,3,4,5,6,7,8,9,10,
				0x82,  0, 6,
					0x49, 0, 3,
		};

        #endregion
        #region FailAt1
        /// <summary>
        /// The opening packet is accepted and the first body packet is rejected.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt1 = {
			0x90, 0, 3,
			0xc0,  0, 3
		};
        /// <summary>
        /// Continue and Bad Request for the failed attempt, then seven Continues and a Success for
        /// the retry.
        /// </summary>
        private static readonly byte[] responses_Many_FailAt1_ThenGood = {
			0x90, 0, 3,
			0xc0,  0, 3,
			0x90,  0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0xA0, 0, 3,
		};
        /// <summary>
        /// The failed Put emits exactly its opening packet and one body packet. The retry resends
        /// the whole body from a new opening packet.
        /// </summary>
        private static readonly byte[] expectedRequests_Many_FailAt1_ThenGood = {
			0x02,  0, 3, // initial packet
			0x02,  0, 16, // length
				0x48, 0, 13, // body, rejected
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 3, // initial packet of the retry
			0x02,  0, 16, // length
				0x48, 0, 13,
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					11,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					21,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					31,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					41,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					51,2,3,4,5,6,7,8,9,10,
				0x82,  0, 6,
					0x49, 0, 3,
		};
        #endregion
        #region FailAtFinal
        /// <summary>
        /// Every packet is accepted up to the final 0x82 packet, which is rejected.
        /// </summary>
        private static readonly byte[] responses_Many_FailAtFinal = {
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0xc0,  0, 3,
		};
        /// <summary>
        /// Eight responses for the first Put ending in Bad Request, then eight more that let the
        /// second Put complete.
        /// </summary>
        private static readonly byte[] responses_Many_FailAtFinal_ThenGood = {
			0x90, 0, 3,
			0x90,  0, 3,
			0x90,  0, 3,
			0x90,  0, 3,
			0x90,  0, 3,
			0x90,  0, 3,
			0x90,  0, 3,
			0xc0,  0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0x90, 0, 3,
			0xA0, 0, 3,
		};
        /// <summary>
        /// Two complete, identical Puts: the first is rejected only at its final packet, so all of
        /// its packets are already on the wire.
        /// </summary>
        private static readonly byte[] expectedRequests_Many_FailAtFinal_ThenGood = {
			0x02,  0, 3, // initial packet
			0x02,  0, 16, // length
				0x48, 0, 13, // body
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					11,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					21,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					31,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					41,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					51,2,3,4,5,6,7,8,9,10,
				0x82,  0, 6,
					0x49, 0, 3,

			0x02,  0, 3, // initial packet
			0x02,  0, 16, // length
				0x48, 0, 13, // body
					1,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					11,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					21,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					31,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					41,2,3,4,5,6,7,8,9,10,
			0x02,  0, 16, // length
				0x48, 0, 13,
					51,2,3,4,5,6,7,8,9,10,
				0x82,  0, 6,
					0x49, 0, 3,
		};
        #endregion
        #endregion Many

        [Test]
        public void putSimpleMany()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_Good, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            // Offset 5 skips the marker bytes. The expected output holds only the 60 body bytes,
            // so Write must copy exactly offset..offset+count.
            strm.Write(body_Many_offsetBy5, 5, body_Many_offsetBy5.Length - 5);
            strm.Close();

            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many, bufOut, lenOut);
        }

        [Test]
        public void putSimpleMany_MsftWirelessLinkResponsesAlwaysOk()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_Good_MsftWirelessLinkResponsesAlwaysOk, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            // Same body and same expected bytes as putSimpleMany; only the responses differ.
            strm.Write(body_Many, 0, body_Many.Length);
            strm.Close();

            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many, bufOut, lenOut);
        }

        #region FailAt0
        /// <summary>
        /// ExpectedException checks both the exception type and its message text.
        /// </summary>
        [Test, ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xC0 (BadRequest).")]
        public void putSimpleMany_FailAt0()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAt0, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            // The attribute passes whether Put, Write or Close raises the exception.
            strm.Write(body_Many, 0, body_Many.Length);
            strm.Close();
        }

        [Test, ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xC0 (BadRequest).")]
        public void putSimpleMany_FailAtFinal()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAtFinal, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length);
            // Close sends the final packet, which is the first one rejected, so the exception has
            // to come from here.
            strm.Close(); // should throw here
            // Reached only if Close returns without throwing.
            Assert.Fail("Should have thrown!");
        }

        [Test]
        public void putSimpleMany_FailAtFinal_ThenGood()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAtFinal_ThenGood, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length);
            try
            {
                // Close sends the final packet and reads the Bad Request.
                strm.Close(); // should throw here
                Assert.Fail("Should have thrown!");
            }
            catch (ObexResponseException ex)
            {
                // The message names the code in hex and its name.
                Assert.AreEqual(ex.Message, "Unexpected OBEX response code: 0xC0 (BadRequest).");
            }

            // The same session is reused after the failure, and outwards keeps appending, so the
            // final comparison covers both Puts.
            strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length); // should not throw
            strm.Close();

            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many_FailAtFinal_ThenGood, bufOut, lenOut);
        }

        [Test]
        public void putSimpleMany_FailAt0_ThenGood()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAt0_ThenGood, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);

            ObexPutStream strm;
            // The rejection must surface from Put or Write, before Close is ever called.
            try
            {
                strm = session.Put(null);
                strm.Write(body_Many, 0, body_Many.Length);
                Assert.Fail("Shoudl have thrown!");
            }
            catch (ObexResponseException ex)
            {
                Assert.AreEqual(ex.Message, "Unexpected OBEX response code: 0xC0 (BadRequest).");
            }

            // A new Put must start with a new opening packet and not resume the rejected one.
            strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length); // should not throw
            strm.Close();

            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many_FailAt0_ThenGood, bufOut, lenOut);
        }
        #endregion
        #region FailAt1
        [Test, ExpectedException(typeof(ObexResponseException), "Unexpected OBEX response code: 0xC0 (BadRequest).")]
        public void putSimpleMany_FailAt1()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAt1, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);
            ObexPutStream strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length);
            strm.Close();
        }

        [Test]
        public void putSimpleMany_FailAt1_ThenGood()
        {
            MemoryStream outwards = new MemoryStream(64);
            MemoryStream inwards = new MemoryStream(responses_Many_FailAt1_ThenGood, false);

            PairOfStream pair = new PairOfStream(inwards, outwards);
            ObexClientSession session = Factory_ObexSessionSmallBoth(pair);

            ObexPutStream strm;
            try
            {
                strm = session.Put(null);
                // Put succeeds here because its opening packet gets Continue. The first body
                // packet is rejected, so Write itself must throw.
                strm.Write(body_Many, 0, body_Many.Length);
                Assert.Fail("Shoudl have thrown!");
            }
            catch (ObexResponseException ex)
            {
                Assert.AreEqual(ex.Message, "Unexpected OBEX response code: 0xC0 (BadRequest).");
            }

            // The retry restarts the body from its first byte.
            strm = session.Put(null);
            strm.Write(body_Many, 0, body_Many.Length);
            strm.Close();

            byte[] bufOut = outwards.GetBuffer();
            int lenOut = (int)outwards.Length;
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests_Many_FailAt1_ThenGood, bufOut, lenOut);
        }
        #endregion
    }
}
