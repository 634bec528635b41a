/*
 * Drives ObexClientSession Get transfers over a PairOfStream that replays canned reply bytes from
 * one MemoryStream and collects the client's request bytes in another, then compares both the body
 * read back and the exact request bytes with expected arrays. Each packet here is an opcode byte
 * and a two-byte big-endian length that counts those three bytes, followed by headers with their
 * own three-byte id-and-length prefix; a Body header with ten data bytes is 13 long inside a
 * 16-byte packet. Get writes the first request and takes its reply before returning, and later
 * requests go out as reads run out of body. Close sends an Abort when the transfer has not ended,
 * and nothing once SuccessFinal has arrived. The early-close fixture reuses one session after
 * Close and relies on the session factories of the second fixture.
 */
using System;
using NUnit.Framework;
using System.IO;
using Obtario.TestsInfrastructure;

namespace Obtario.Obex.Tests.Session
{
	/// <summary>
	/// Abandons a Get after two body reads and checks three things: the Abort that Close sends, the
	/// error Close raises when the Abort is refused, and that the same session then carries a full
	/// second Get.
	/// </summary>
	[TestFixture]
	public class Test_Session_GetStream_EarlyClose
	{
		/// <summary>
		/// Replies for the abandoned Get: two 16-byte ContinueFinal packets, each with a 13-byte
		/// Body header of ten data bytes, then a bare 3-byte SuccessFinal that answers the Abort
		/// from Close rather than a Get.
		/// </summary>
		public static readonly byte[] GetMany_CloseAfter2Reads_Response = {
			/* 1 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 2 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13,
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 3 */
				(byte) Oc.SuccessFinal, 0,3
		};
		/// <summary>
		/// Client side of that exchange: the two bare Gets answered by the body packets, then the
		/// 3-byte Abort; nothing else may appear in the output.
		/// </summary>
		public static readonly byte[] GetMany_CloseAfter2Reads_ExpectedReq = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,
				        0, 3,
				(byte) Oc.Abort , 0, 3
		};

		/// <summary>
		/// The early-close replies, including the SuccessFinal for the Abort, followed by the
		/// replies of a complete second transfer: five body packets and a 6-byte SuccessFinal
		/// holding an empty 3-byte EndOfBody header.
		/// </summary>
		public static readonly byte[] GetMany_CloseAfter2Reads_ThenGood_Response = {
			/* 1 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 2 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 3 */
				(byte) Oc.SuccessFinal, 0, 3,

			/* for 2nd Get session */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 2 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 21, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 31, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 41, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
		};

		/// <summary>
		/// The second transfer needs six Gets: five answered by Body packets and one answered by
		/// the SuccessFinal that ends the body.
		/// </summary>
		public static readonly byte[] GetMany_CloseAfter2Reads_ThenGood_ExpectedReq = {
			/* for first Get session */
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Abort , 0, 3,
			/* for 2nd Get session */
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3
		};

		/// <summary>
		/// Fifty bytes, the ten data bytes of each of the five Body headers in order; only the
		/// first byte of each group (1, 11, 21, 31, 41) tells the packets apart.
		/// </summary>
		public static readonly byte[] GetMany_ExpectedBody = {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,   11, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 21, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 31, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 41, 2 , 3, 4, 5, 6, 7, 8, 9, 10};

		/// <summary>
		/// Same as the ThenGood replies except that NotImplemented with the Final bit answers the
		/// Abort, a 3-byte packet that makes Close throw; the second transfer's replies follow
		/// unchanged.
		/// </summary>
		public static readonly byte[] GetMany_CloseAfter2Reads_Bad_ThenGood_Response = {
			/* 1 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 2 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 3 */
				(byte) Oc.NotImplemented | (byte) Feat.Final, 0, 3,

			/* for 2nd Get session */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
			/* 2 */
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, 
				 21, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 31, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, 
				 41, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
		};

		/// <summary>
		/// The first Read uses the reply Get already received, the second sends one more Get, and
		/// Close then abandons the transfer, so the output must hold exactly two Gets and one
		/// Abort.
		/// </summary>
		[Test]
		public void getEarlyClose() {
			// The capacity is only a starting size; the stream grows as the client writes, so its
			// Length, not 64, bounds what is compared.
			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			// Read-only stream over the canned replies; the client takes them in order, one packet
			// per request, so an extra or missing request shifts every later reply.
			var ins = new MemoryStream(GetMany_CloseAfter2Reads_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			// A null name gives a request without a Name header; the first bare Get is written and
			// its reply read before Get returns.
			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int got;
			int t=0;

			// Returns the ten data bytes of the first Body reply; t moves from 0 to 10 so the next
			// read appends after them.
			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			// The first reply is used up, so this read sends the second Get and takes its Body; t
			// goes from 10 to 20.
			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			// Close also reads the SuccessFinal that answers the Abort, the last packet in the
			// reply array.
			gos.Close(); /* writes a Abort at soonest */

			// GetBuffer returns the whole backing array, which can be longer than what was
			// written, so the comparison is limited to outs.Length bytes.
			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(GetMany_CloseAfter2Reads_ExpectedReq, outbuf, outlen);
		}

		/// <summary>
		/// Abandons a transfer as above, then starts a second Get on the same session, which must
		/// see a clean request and reply sequence and the full 50-byte body.
		/// </summary>
		[Test]
		public void getEarlyClose_Good_ThenGood() {
			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetMany_CloseAfter2Reads_ThenGood_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int got;
			int t=0;

			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			gos.Close();
			// The new Get writes its request right after the Abort, and its reply is the first
			// packet after the Abort's SuccessFinal.
			gos =os.Get(null);
			// t restarts at 0 so the second body overwrites the 20 bytes left in buff by the first
			// transfer.
			t = 0;

			// Each call writes at offset t; t reaches 50 over the five Body replies, and the read
			// that meets the SuccessFinal returns 0 and ends the loop.
			do {
				got = gos.Read(buff, t, buff.Length - t); 
				t+=got;
			} while (got != 0);

			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedBody, buff, t);

			// Once the end has been seen, another Read must return 0 without writing a request,
			// since the final comparison counts every Get.
			got = gos.Read(buff, 0, buff.Length); 
			Assert.AreEqual(0, got); /*don't call any remaining Gets before Close */

			// The transfer already ended, so no Abort joins the expected output.
			gos.Close();

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			// Nine requests in all: Get, Get and Abort for the abandoned transfer, then six Gets
			// for the complete one.
			Tests_Values.Assert_AreEqual_Buffer(GetMany_CloseAfter2Reads_ThenGood_ExpectedReq, outbuf, outlen);
		}

		/// <summary>
		/// Same flow as the ThenGood test, but the peer refuses the Abort; Close must surface that
		/// as an exception and the session must still serve the next Get.
		/// </summary>
		[Test]
		public void getEarlyClose_Bad_ThenGood() {
			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetMany_CloseAfter2Reads_Bad_ThenGood_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int got;
			int t=0;

			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			got = gos.Read(buff, t, buff.Length - t); /* in */
			t+=got;

			// Close must throw; reaching Assert.Fail means it returned normally.
			try {
				gos.Close();
				Assert.Fail("should have thrown!");
			}
			catch (ObexResponseException oresex) {
				// The message names the reply code as 0xD1, the NotImplemented opcode with the
				// Final bit set in the reply array.
				Assert.AreEqual("Unexpected OBEX response code: 0xD1 (NotImplemented).", oresex.Message, "exception message!");
			}
			// The refused Abort still ends the first transfer on the client side: this Get writes
			// its request and reads the next reply as in the ThenGood test.
			gos =os.Get(null);
			t = 0;

			do {
				got = gos.Read(buff, t, buff.Length - t); 
				t+=got;
			} while (got != 0);

			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedBody, buff, t);

			got = gos.Read(buff, 0, buff.Length); 
			Assert.AreEqual(0, got); /*don't call any remaining Gets before Close */

			gos.Close();

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			// The client bytes equal those of the ThenGood test, since the two tests differ only
			// in the server's reply to the Abort.
			Tests_Values.Assert_AreEqual_Buffer(GetMany_CloseAfter2Reads_ThenGood_ExpectedReq, outbuf, outlen);
		}


	}

	/// <summary>
	/// Single Get transfers against canned replies, checking the body read back and every request
	/// byte, plus the static data and session factories the other fixtures use.
	/// </summary>
	[TestFixture]
	public class Test_Session_GetStream
	{
		/// <summary>
		/// Five Body packets of 10 data bytes each, then SuccessFinal holding an empty EndOfBody.
		/// </summary>
		public static readonly byte[] GetMany_Response= {
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, /* 0 .. 15+3 */
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,

		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, /* 16 .. 31+32 */
				 11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13, /* 32 .. 47+48 */
				 21, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, /* 48 .. 63 +64 */
				 31, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0, 13, /* 64 .. 79 + 80*/
				 41, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
		};
		/// <summary>
		/// Six bare Gets, one per reply above: Get writes the first, and the rest go out as reads
		/// run out of body.
		/// </summary>
		public static readonly byte[] GetMany_ExpectedReq = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3
		};

		/// <summary>
		/// The same 50 bytes as the early-close fixture's expected body.
		/// </summary>
		public static readonly byte[] GetMany_ExpectedBody = {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,   11, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 21, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 31, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 41, 2 , 3, 4, 5, 6, 7, 8, 9, 10};

		public static ObexClientSession Factory_ObexSession()
		{
			return Factory_ObexSessionBig(null);
		}

		/// <summary>
		/// The second constructor argument becomes PduFactory.LocalMru, as the asserts in the other
		/// factories read back; PeerMru keeps whatever the constructor gives it.
		/// </summary>
		public static ObexClientSession Factory_ObexSessionBig(Stream strm)
		{
			var os = new ObexClientSession (strm, 4096);
			return os;
		}

		/// <summary>
		/// Both sizes at 20, so a request holding Name and Type (34 bytes) must be split; the
		/// Debug.Assert checking LocalMru runs only in debug builds.
		/// </summary>
		public static ObexClientSession Factory_ObexSessionSmallBoth(Stream strm)
		{
			var os = new ObexClientSession (strm, 20);
			os.PduFactory.PeerMru=20;
			System.Diagnostics.Debug.Assert(os.PduFactory.LocalMru == 20);
			return os;
		}
		/// <summary>
		/// Only the peer size drops to 20, so outgoing requests split as with SmallBoth while
		/// LocalMru stays 4096.
		/// </summary>
		public static ObexClientSession Factory_ObexSessionSmallPeer(Stream strm)
		{
			var os = new ObexClientSession (strm, 4096);
			os.PduFactory.PeerMru=20;
			System.Diagnostics.Debug.Assert(os.PduFactory.LocalMru == 4096);
			return os;
		}

		/// <summary>
		/// One body packet, then the end: the first Read returns the ten bytes from the reply Get
		/// already received, and the second sends a Get and meets the SuccessFinal.
		/// </summary>
		[Test]
		public void getOne() {
			byte[] GetOne_Response= {
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			// Two bare Gets. The second one collects the SuccessFinal reply.
			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			// The SuccessFinal carries an empty EndOfBody, so this read ends the body with 0
			// rather than returning data.
			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			// Close adds no Abort, so the output holds just the two Gets.
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}

		[Test]
		public void getOne_wConnId() {
			byte[] GetOne_Response= {
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			// The first request is 8 bytes: the 3-byte packet head plus a 5-byte ConnId header
			// holding 127 as a big-endian four-byte value; the follow-up Get carries no ConnId.
			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 8,
				(byte) Hc.ConnId,  0, 0, 0, 127,
				(byte) Oc.Get | (byte) Feat.Final, 0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os = Factory_ObexSessionBig(pps);

			// Set before Get so that it reaches the first request.
			os.ConnectionId = 127;

			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}

		[Test]
		public void getOne_wNameAndType() {
			byte[] GetOne_Response= {
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			// 34 = 3 + 17 + 14. The Name header is 3 + 14: "aa.txt" as six two-byte big-endian
			// characters plus a two-byte null; the Type header is 3 + 11: the ten ASCII bytes of
			// text/plain plus a one-byte null.
			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 34,
				(byte) Hc.Name, 00, 17,
                                (byte) 0, (byte) 'a', (byte) 0, (byte) 'a', (byte) 0, (byte) '.', (byte) 0, (byte) 't', (byte) 0, (byte) 'x', (byte) 0, (byte) 't', (byte) 0, (byte) 0, 
				(byte) Hc.Type,  0,  14,
				(byte) 't', (byte) 'e', (byte) 'x', (byte) 't', (byte) '/', (byte) 'p', (byte) 'l', (byte) 'a', (byte) 'i', (byte) 'n', (byte) 0,
				(byte) Oc.Get | (byte) Feat.Final, 0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Factory_ObexSessionBig(pps);

			// Both headers fit in one request under the Big factory, so they share the first Get
			// with the Final bit.
			ObexGetStream gos =os.Get("aa.txt", "text/plain");
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}

		[Test]
		public void getOne_wTypeAlone_isDefaultGet() {
			byte[] GetOne_Response= {
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			// With a null name no Name header is written; the request is 3 + 14 bytes for the Type
			// header alone.
			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 17,
				(byte) Hc.Type,  0,  14,
				(byte) 't', (byte) 'e', (byte) 'x', (byte) 't', (byte) '/', (byte) 'p', (byte) 'l', (byte) 'a', (byte) 'i', (byte) 'n', (byte) 0,
				(byte) Oc.Get | (byte) Feat.Final, 0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get (null, "text/plain");
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}

		[Test]
		public void getOne_wNameAndType_split() {
			// The first reply is an empty 3-byte ContinueFinal that answers the partial request;
			// body and end then follow as in getOne.
			byte[] GetOne_Response= {
				(byte) Oc.ContinueFinal, 0, 3,
		                (byte) Oc.ContinueFinal, 0, 16,
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			// The 34-byte request does not fit in 20, so it goes out as a 20-byte Get without the
			// Final bit holding only Name, then a 17-byte Get with Final holding Type; a bare Get
			// then collects the end.
			byte[] expectedClientPackets = {
				(byte) Oc.Get, 0, 20,
				(byte) Hc.Name, 00, 17,
                                (byte) 0, (byte) 'a', (byte) 0, (byte) 'a', (byte) 0, (byte) '.', (byte) 0, (byte) 't', (byte) 0, (byte) 'x', (byte) 0, (byte) 't', (byte) 0, (byte) 0, 
				(byte) Oc.Get | (byte) Feat.Final, 0, 17,
				(byte) Hc.Type,  0,  14,
				(byte) 't', (byte) 'e', (byte) 'x', (byte) 't', (byte) '/', (byte) 'p', (byte) 'l', (byte) 'a', (byte) 'i', (byte) 'n', (byte) 0,
				(byte) Oc.Get | (byte) Feat.Final, 0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			// SmallBoth sets both sizes to 20, which forces the split.
			ObexClientSession os= Factory_ObexSessionSmallBoth(pps);

			ObexGetStream gos =os.Get("aa.txt", "text/plain");
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}
	
		[Test]
		public void getOne_wNameAndType_split_alsoWithResponseMetadata() {
			// The first reply carries a 13-byte Description header instead of being empty, and the
			// second is 21 = 3 + a 5-byte Count (value 1) + a 13-byte Body; only the Body bytes
			// reach Read.
			byte[] GetOne_Response= {
				(byte) Oc.ContinueFinal, 0, 16, /* To confirm receipt of the Put */
				(byte) Hc.Description, 0,13,
				 (byte) 0, (byte) 'a', (byte) 0, (byte) 'b', (byte) 0, (byte) 'c', (byte) 0, (byte) 'd', (byte) 0,  (byte) 0,
		                (byte) Oc.ContinueFinal, 0, 21,
				(byte) Hc.Count, 0,0,0,1, /* Count, 1 */
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
		                (byte) Oc.SuccessFinal, 0, 6,
				(byte) Hc.EndOfBody, 0, 3
			};
			byte[] expectedClientPackets = {
				(byte) Oc.Get, 0, 20,
				(byte) Hc.Name, 00, 17,
                                (byte) 0, (byte) 'a', (byte) 0, (byte) 'a', (byte) 0, (byte) '.', (byte) 0, (byte) 't', (byte) 0, (byte) 'x', (byte) 0, (byte) 't', (byte) 0, (byte) 0, 
				(byte) Oc.Get | (byte) Feat.Final, 0, 17,
				(byte) Hc.Type,  0,  14,
				(byte) 't', (byte) 'e', (byte) 'x', (byte) 't', (byte) '/', (byte) 'p', (byte) 'l', (byte) 'a', (byte) 'i', (byte) 'n', (byte) 0,
				(byte) Oc.Get | (byte) Feat.Final, 0, 3
			};

			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetOne_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			// Only the peer size is 20, so requests split as before, while the 21-byte second
			// reply stays within the local 4096.
			ObexClientSession os= Factory_ObexSessionSmallPeer(pps);

			ObexGetStream gos =os.Get("aa.txt", "text/plain");
			byte[] buff = new byte[1024];
			int ress;

			ress = gos.Read(buff, 0, buff.Length); /* in */

			byte[] buf2=   {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10};
			Tests_Values.Assert_AreEqual_Buffer(buf2, buff,ress);

			ress = gos.Read (buff, 0, buff.Length); /* 0 */
			Assert.AreEqual(0, ress);
			gos.Close(); /* 0 */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);
		}

		/// <summary>
		/// Five body replies are read in one loop into consecutive parts of buff, then the end.
		/// </summary>
		[Test]
		public void getMany() {
			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os= Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);
			byte[] buff = new byte[1024];
			int got;
			int t=0;

			do {
				got = gos.Read(buff, t, buff.Length - t); 
				t+=got;
			} while (got != 0);

			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedBody, buff, t);

			got = gos.Read(buff, 0, buff.Length); 
			Assert.AreEqual(0, got); /*don't call any remaining Gets before Close */

			gos.Close();

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedReq, outbuf, outlen);
		}

		/// <summary>
		/// A transfer whose very first reply is a SuccessFinal with an empty EndOfBody.
		/// </summary>
		[Test]
		public void getZeroLengthBody()
		{
			/* first let's get -- and what it means :P -- client's PDUs */
			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
			}; 
			var outs1 = new MemoryStream(64); /* 64 = some large debugging vale */
			byte[] GetZeroLengthBody_Response = {
				(byte) Oc.SuccessFinal, /* EmptyBodyPDU = */ 0, 6,
				(byte) Hc.EndOfBody, 0,3
	                        };
			var ins1 = new MemoryStream(GetZeroLengthBody_Response, false);
			var pps1 = new PairOfStream(ins1, outs1); /* no server outs, always succeed write */
			ObexClientSession os1	= Factory_ObexSessionBig(pps1);

			// Get alone writes the single bare request, which the check below confirms before any
			// Read.
			ObexGetStream gos =os1.Get(null);

			var outbuf1 = outs1.GetBuffer();
			var outlen1 = (int) outs1.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf1, outlen1);

			byte[] buff = new byte[1024];
			// The body is empty, so the first Read returns 0.
			var got = gos.Read(buff, 0, buff.Length);
			Assert.AreEqual(0, got);

			gos.Close();
		}

		/// <summary>
		/// Replies holding only metadata come before the body; each costs a Get but adds no bytes
		/// to what Read returns.
		/// </summary>
		[Test]
		public void getMany_firstWithMetaDataOnlyNoBody()
		{
			var outs = new MemoryStream(64); /* 64 = some large debugging vale */
			// First reply: a 17-byte packet with a Type header. Second: 26 = 3 + a 5-byte
			// Time4Byte header + an 18-byte Time header of 15 data bytes. Five body packets and
			// the end follow.
			byte[] GetMany_Response = {
                                   (byte) Oc.ContinueFinal, 0, 17, (byte) Hc.Type, 0,14,
                                      (byte) 't', (byte) 'e', (byte) 'x', (byte) 't', (byte) '/', (byte) 'p', (byte) 'l', (byte) 'a', (byte) 'i', (byte) 'n', (byte) 0,
                                   (byte) Oc.ContinueFinal, 0, 26, (byte) Hc.Time4Byte, 0,0, 0,10,
                                      (byte) Hc.Time, 0,18,
                                    (byte) 50,  (byte) 48,  (byte) 48,  (byte) 54,  (byte) 48,  (byte) 53,
                                    (byte) 48,  (byte) 49,  (byte) 84,  (byte) 49,  (byte) 48,  (byte) 49,
                                    (byte) 57,  (byte) 48,  (byte) 48,
                                (byte) Oc.ContinueFinal, 0, 16, (byte) Hc.Body, 0,13, 
                                     1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.ContinueFinal, 0, 16, (byte) Hc.Body, 0, 13, 
                                     11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
                                    (byte) Oc.ContinueFinal, 0, 16, (byte) Hc.Body, 0, 13, 
                                     21, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
                                    (byte) Oc.ContinueFinal, 0, 16, (byte) Hc.Body, 0, 13, 
                                     31, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
                                    (byte) Oc.ContinueFinal, 0, 16, (byte) Hc.Body, 0, 13, 
                                     41, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.SuccessFinal, 0, 6, (byte) Hc.EndOfBody, 0, 3
			};
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			ObexClientSession os	= Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);

			byte[] GetMany_ExpectedBody = {1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,   
                               11, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 
                               21, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 
                               31, 2 , 3, 4, 5, 6, 7, 8, 9, 10, 
                               41, 2 , 3, 4, 5, 6, 7, 8, 9, 10};

			byte[] buff = new byte[1024];
			int got, t=0;

			// Read must not return 0 on a metadata-only reply, or the loop would stop early with t
			// at 0 instead of 50.
			do {
				got = gos.Read(buff, t, buff.Length - t); 
				t+=got;
			} while (got != 0);

			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedBody, buff, t);

			got = gos.Read(buff, 0, buff.Length); 
			Assert.AreEqual(0, got); /*don't call any remaining Gets before Close */

			gos.Close();

			// Eight Gets: two for the metadata replies, five for the body packets and one for
			// SuccessFinal.
			byte[] GetMany_ExpectedReq = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3
			};
			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(GetMany_ExpectedReq, outbuf, outlen);
		}

		/// <summary>
		/// The last reply is a bare 3-byte SuccessFinal with no EndOfBody, which must raise
		/// ProtocolViolationException with this message.
		/// </summary>
		[Test]
		[ExpectedException(typeof(System.Net.ProtocolViolationException),"Get Final PDU does not contains EndOfBody")]
		public void getMany_finalWithNoEoB() {
			// Destination for the body that GetTo copies.
			var outx = new MemoryStream();
			var outs = new MemoryStream(64);
			byte[] GetTo_Response = {
		                (byte) Oc.ContinueFinal, 0, 16, /* will be rejected as it is, but partially read!!! */
				(byte) Hc.Body, 0,13,
				 1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				(byte) Oc.SuccessFinal, 0, 3};

			var ins = new MemoryStream(GetTo_Response, false);
			var pps = new PairOfStream(ins, outs); /* no server outs, always succeed write */
			var os= Factory_ObexSessionBig (pps);

			// GetTo sends the Gets itself; the SuccessFinal without EndOfBody that answers the
			// second Get raises the expected exception.
			os.GetTo(outx, null);

			byte[] expectedClientPackets = {
				(byte) Oc.Get | (byte) Feat.Final,  0, 3,
				(byte) Oc.Get | (byte) Feat.Final,  0, 3
			};
			
			/* note that even just this sole function would actually test several different functions of the session */

			var outbuf = outs.GetBuffer();
			var outlen = (int) outs.Length;
			Tests_Values.Assert_AreEqual_Buffer(expectedClientPackets, outbuf, outlen);


			byte[] GetTo_Response_Expected = {
				1, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				11, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				21, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				31, 2 , 3, 4, 5, 6, 7, 8, 9, 10,
				41, 2 , 3, 4, 5, 6, 7, 8, 9, 10
			};
			var outbuf2 = outx.ToArray();
			Assert.AreEqual(GetTo_Response_Expected, outbuf2);
		}
	}
}
