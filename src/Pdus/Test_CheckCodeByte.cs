/*
 * Checks how ObexPduFactory validates the opcode byte at the front of a PDU buffer.
 * CheckRequestCode accepts put codes with or without the final bit, but throws
 * ProtocolViolationException for connect without it. CheckResponseCode accepts every code with the
 * final bit set and rejects every code without it, always with the same message.
 */
using System.Net ;
using NUnit.Framework;

using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
	[TestFixture]
	public class Test_CheckCodeByte
	{
		/// <summary>
		/// Each test builds its own factory, so no state carries from one test to the next.
		/// </summary>
		static ObexPduFactory getPduF()
		{
			ObexPduFactory r = new ObexPduFactory(1024) ;
			return r ;
		}

		[Test]
		public void putFinal()
		{
			getPduF().CheckRequestCode( new byte[] { 0x82 } ) ;
		}
		[Test]
		public void putNonFinal()
		{
			getPduF().CheckRequestCode( new byte[] { 0x02 } ) ;
		}
		[Test]
		public void putFinalCleared()
		{
			// Test the method that clears final flag.
			ObexPduFactory f = getPduF() ;

			byte[] buf = new byte[3] ;
			buf[0] = 0x82 ;

			// ClearFinalBit changes the byte in place through ref, so 0x82 becomes 0x02 inside the
			// buffer, and the cleared put code must still pass the request check.
			f.ClearFinalBit(ref buf[0]) ;
			Assert.AreEqual(0x02, buf[0]) ;

			f.CheckRequestCode(buf) ;
		}
		[Test]
		public void putFinalNonCleared()
		{
			byte[] buf = new byte[3] ;
			buf[0] = 0x82 ;
			// Only byte 0 holds a code here; the other two bytes stay zero, and the check must
			// still accept the buffer.
			Assert.AreEqual( 0x82, buf[0]) ;

			getPduF().CheckRequestCode(buf) ;
		}

		[Test]
		public void connectFinal()
		{
			getPduF().CheckRequestCode( new byte[] { 0x80 } ) ;
		}
		[Test]
		[ExpectedException(typeof(ProtocolViolationException),"Given request Opcode must have Final bit set.")]
		public void connectNonFinal()
		{
			// 0x00 is connect without the final bit, and unlike the non-final put 0x02 it must be
			// rejected.
			byte[] buf = new byte[1] ;
			buf[0] = 0x00 ;
			getPduF().CheckRequestCode( buf ) ;
		}

		[Test]
		public void allRequestCodesFinalOk()
		{
			ObexPduFactory pdus = getPduF() ;
			byte[] b = new byte[1] ;
			// i covers all 128 values of the low seven bits, so OR-ing in FinalBitMask yields
			// every request code with the final bit set, and each must pass.
			for (int i=0; i <= 0x7f; i++)
			{
				b[0] = (byte)(i | (byte)ObexOpcode.FinalBitMask) ;
				pdus.CheckRequestCode(b);
			}
		}
		[Test]
		public void allResponseCodesFinalOk()
		{
			ObexPduFactory pdus = getPduF() ;
			byte[] b = new byte[1] ;
			for (int i=0; i <= 0x7f; i++)
			{
				b[0] = (byte)(i | (byte)ObexOpcode.FinalBitMask);
				pdus.CheckResponseCode(b);
			}
		}
		[Test]
		public void allResponseCodesNonFinalFail()
		{
			ObexPduFactory pdus = getPduF() ;
			byte[] b = new byte[1] ;
			for (int i=0; i <= 0x7f; i++)
			{
				// Here the byte is only the low seven bits, so no code has the final bit set. Each
				// must throw with exactly this message, and reaching Assert.Fail means one was
				// accepted.
				b[0] = (byte)i;
				try
				{
					pdus.CheckResponseCode(b);
					Assert.Fail("Should have thrown!") ;
				}
				catch(ProtocolViolationException e)
				{
					Assert.AreEqual("Response Code must have Final bit set.",
						e.Message) ;
				}
			}
		}
		[Test]
		[ExpectedException(typeof(ProtocolViolationException),"Response Code must have Final bit set.")]
		public void continueNonFinal()
		{
			getPduF().CheckResponseCode( new byte[] { 0x10 } ); 
		}
		[Test]
		[ExpectedException(typeof(ProtocolViolationException),"Response Code must have Final bit set.")]
		public void okNonFinal()
		{
			getPduF().CheckResponseCode( new byte[] { 0x20 } ); 
		}
	}
}
