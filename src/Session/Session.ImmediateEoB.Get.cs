using System.IO;
using NUnit.Framework;

namespace Obtario.Obex.Tests.Session
{
	[TestFixture]
	public class Test_Session_GetStream_ImmediateEoB
	{

		static ObexClientSession OS_Factory()
		{
			var os = new ObexClientSession (null, 0xffff);
			os.PduFactory.PeerMru = 1000;
			return os;
		}

		[Test]
		public void getPeerReturnEoBImmediately() 
		{
			// Each reply is an opcode, a two-byte big-endian length covering the whole packet,
			// then headers. Here 6 = 3 for the reply plus 3 for an EndOfBody header with no data,
			// so the whole body is empty.
			byte[] GetMany_Response= {
		                (byte) Oc.SuccessFinal, /* SuccessFinal now ok here But ! */
		                0, 6,
		                (byte) Hc.EndOfBody, 0, 3
			};

			var outs = new MemoryStream(64);
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new Obtario.TestsInfrastructure.CanBlockReadUntilNWritesPairOfStream(ins, outs);
			var os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);

			byte[] buff = new byte[10];
			// The first Read has to consume this packet before it can tell the body is empty, so
			// it returns 0 only after parsing the EndOfBody header.
			Assert.AreEqual(0, gos.Read (buff, 0, buff.Length)); /* the complication with SuccessFinal is that it 
				 * can be identified late, with respect of the
				 * beginning of its PDU; in this case the body
				 *is actually empty, but we will be able to
				 * notice this only with reading the EoB PDU
				 * [in principle we could optimize this special case]
				 */

			gos.Close();
		}

		[Test]
		public void getPeerReturnEoBImmediately_NeverHavingCalledRead()  /* and even more so never back before needing to close it */
		{
			// Same empty-body reply. Close must accept a final reply it has already received even
			// though Read was never called.
			byte[] GetMany_Response= {
		                (byte) Oc.SuccessFinal, /* SuccessFinal now ok here But ! */
		                0, 6,
		                (byte) Hc.EndOfBody, 0, 3
			};

			var outs = new MemoryStream(64);
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new Obtario.TestsInfrastructure.CanBlockReadUntilNWritesPairOfStream(ins, outs);
			var os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			// Get has already sent its request and received the SuccessFinal reply, so Close has no
			// Abort to send.
			ObexGetStream gos =os.Get(null);

			gos.Close();
		}

		[Test]
		public void getPeerReturnEoBWithContentImmediately()  /* SuccessFinal now ok here */
		{
			// 16 = 3 for the reply plus 13 for EndOfBody (3 header bytes plus 10 data bytes). Body
			// data may arrive in the same final packet.
			byte[] GetMany_Response= {
		                (byte) Oc.SuccessFinal, /* SuccessFinal now ok here also with body*/
				0, 16,
				(byte) Hc.EndOfBody, 0,13,
				 0, 1, 2 , 3, 4, 5, 6, 7, 8, 9,
			};

			var outs = new MemoryStream(64);
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new Obtario.TestsInfrastructure.CanBlockReadUntilNWritesPairOfStream(ins, outs);
			var os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);

			byte[] buff = new byte[20];
			// One Read returns all ten bytes, because the buffer of 20 is larger than the body.
			var bi =  gos.Read (buff, 0, buff.Length);

			Tests_Values.Assert_AreEqual_Buffer
				(new byte[] {0, 1, 2 , 3, 4, 5, 6, 7, 8, 9,},
				 buff, bi);

			gos.Close();
		}

		[Test]
		public void getPeerReturnEoBWithContentImmediately_NeverHavingCalledRead()  /* SuccessFinal now ok here */
		{
			// Close without Read must also accept a final reply that still holds unread body data.
			byte[] GetMany_Response= {
		                (byte) Oc.SuccessFinal, /* SuccessFinal now ok here also with body*/
				0, 16,
				(byte) Hc.EndOfBody, 0,13,
				 0, 1, 2 , 3, 4, 5, 6, 7, 8, 9,
			};

			var outs = new MemoryStream(64);
			var ins = new MemoryStream(GetMany_Response, false);
			var pps = new Obtario.TestsInfrastructure.CanBlockReadUntilNWritesPairOfStream(ins, outs);
			var os= Test_Session_GetStream.Factory_ObexSessionBig(pps);

			ObexGetStream gos =os.Get(null);

			gos.Close();
		}
	}
}
