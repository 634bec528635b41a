/*
 * Checks that ObexPduFactory.CreateRequest refuses to build a request PDU larger than the size the
 * factory is given. Each header kind (byte sequence, Unicode string, one-byte, four-byte) is tried
 * with room to spare, exact room, too little room, room for only the header prefix, and room for
 * only the PDU prefix. Any shortfall must throw ObexCreateTooLongException. A body stream behaves
 * differently: it is cut down to what fits and never throws. Connect requests are tested the same
 * way with their longer fixed prefix.
 */
using System.IO ;
using NUnit.Framework;

using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
	[TestFixture]
	public class Test_Create_RequestPdus_WhenBufferNotBigEnough
	{
		/// <summary>
		/// Six bytes used both as a byte-sequence header value and as body stream content;
		/// VerifyTestSettings confirms that testData_Length matches.
		/// </summary>
		static readonly byte[] testData = new byte[]
			{
				23, 59, 128, 255, 99, 1
			} ;        

		/// <summary>
		/// Given as a full type name, for the string form of ExpectedException.
		/// </summary>
		const string exceptionOnOverrun =
			"Obtario.Obex.Pdus.ObexCreateTooLongException" ;

		/// <summary>
		/// In the Unicode header "az" takes 6 bytes: two UTF-16 characters plus a two-byte
		/// terminator. That is the same size as testData, so the string and byte-sequence cases
		/// share the sizes below.
		/// </summary>
		const string testDataString = "az" ;
		const int 
			testData_Length = 6 ;

		/// <summary>
		/// The request is a 3-byte PDU prefix, plus a 3-byte header prefix, plus 6 data bytes, for
		/// 12 bytes. So 12 just fits and 11 is one short; 6 holds both prefixes but no data, and 3
		/// holds only the PDU prefix.
		/// </summary>
		const int SpaceEnough = 21 ;
		const int SpaceJustEnough = 12 ;
		const int SpaceNotEnough = 11 ;
		const int SpaceNoData = 6 ;
		const int SpaceNotHeader = 3 ;
		const int expectedResultLength = 12 ;
		[Test]
		public void VerifyTestSettings()
		{
			Assert.AreEqual( testData_Length, testData.Length) ; // Data field is 6 bytes.
		}

		private ObexHeaderCollection headersWithByteSeq()
		{
			return new ObexHeaderCollection() {
				{ ObexHeaderId.ObjectClass, testData }
			} ;
		}
		private ObexHeaderCollection headersWithString()
		{
			return new ObexHeaderCollection() {
				{ ObexHeaderId.UnusedUnicode, testDataString }
			} ;
		}
		private Stream bodyStream()
		{
			// Read-only MemoryStream over testData; each call gives a new stream at position 0, so
			// tests never share a read position.
			return new MemoryStream(testData, false) ;
		}
		/// <summary>
		/// A one-byte header takes 2 bytes (identifier and value), giving 3 + 2 = 5 in all. 4 is
		/// one short, and 3 leaves room for the PDU prefix only, which is why OneByteNotEnough and
		/// OneByteNotHeader are equal.
		/// </summary>
		const int TotalOneByteHeaderLength = 2 ;
		const int OneByteEnough = 10 ;
		const int OneByteJustEnough = 5 ;
		const int OneByteNotEnough = 3 ;
		const int OneByteNoData = 4 ;
		const int OneByteNotHeader = 3 ;
		const int expectedOneByteResultLength = 5 ;

		const byte testDataOneByte = 99 ;
		private ObexHeaderCollection headersWithOneByte()
		{
			return new ObexHeaderCollection() {
				{ ObexHeaderId.UnusedOneByte, testDataOneByte }
			} ;
		}
		/// <summary>
		/// A four-byte header takes 5 bytes, so the PDU is 3 + 5 = 8. 6 and 4 both stop partway
		/// through the header, and 3 holds only the PDU prefix.
		/// </summary>
		const int TotalFourByteHeaderLength = 5 ;
		const int FourByteEnough = 13 ;
		const int FourByteJustEnough = 8 ;
		const int FourByteNotEnough = 6 ;
		const int FourByteNoData = 4 ;
		const int FourByteNotHeader = 3 ;
		const int expectedFourByteResultLength = 8 ;

		/// <summary>
		/// Declared as a byte, but stored under a four-byte header id; the expected total of 8
		/// requires it to be written as four bytes.
		/// </summary>
		const byte testDataFourByte = 99 ;
		private ObexHeaderCollection headersWithFourByte()
		{
			return new ObexHeaderCollection() {
				{ ObexHeaderId.CreatorId, testDataFourByte }
			} ;
		}


		/*
		 * Now the tests
		 */
		[Test]
		public void req_SpaceEnough_ByteSeq()
		{
			// 21 leaves 9 bytes spare, yet the result is still 12 bytes, because the PDU is sized
			// to its content and not to the space allowed.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceEnough) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;

			Assert.AreEqual(expectedResultLength, r.Length) ;
			// don't check anything else.
		}
		[Test]
		public void req_SpaceJustEnough_ByteSeq()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceJustEnough) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;

			Assert.AreEqual(expectedResultLength, r.Length) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNotEnough_ByteSeq()
		{
			// 11 is one byte less than the 12 needed; the header is not split, so creation must
			// throw rather than truncate.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotEnough) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNoData_ByteSeq()
		{
			// 6 fits the PDU prefix and the header's 3-byte prefix but none of its 6 data bytes,
			// which must still throw.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNoData) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void req_SpaceNotHeader_ByteSeq()
		{
			// 3 fits only the PDU prefix, with no room for any part of the header.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotHeader) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		public void req_SpaceEnough_String()
		{
			// The string header also needs 9 bytes, so these tests use the same limits and
			// expected length as the byte-sequence ones.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceEnough) ;
			ObexHeaderCollection headers = headersWithString() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		
			Assert.AreEqual(expectedResultLength, r.Length) ;
			// don't check anything else.
		}
		[Test]
		public void req_SpaceJustEnough_String()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceJustEnough) ;
			ObexHeaderCollection headers = headersWithString() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;

			Assert.AreEqual(expectedResultLength, r.Length) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNotEnough_String()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotEnough) ;
			ObexHeaderCollection headers = headersWithString() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNoData_String()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNoData) ;
			ObexHeaderCollection headers = headersWithString() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void req_SpaceNotHeader_String()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotHeader) ;
			ObexHeaderCollection headers = headersWithString() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		public void req_SpaceJustEnough_OneByte()
		{
			// 5 is exactly the 3-byte prefix plus the 2-byte header.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(OneByteJustEnough) ;
			ObexHeaderCollection headers = headersWithOneByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;

			Assert.AreEqual(expectedOneByteResultLength, r.Length) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNotEnough_OneByte()
		{
			// 3 leaves no room for any part of the one-byte header.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(OneByteNotEnough) ;
			ObexHeaderCollection headers = headersWithOneByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNoData_OneByte()
		{
			// 4 fits the header identifier but not its value byte.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(OneByteNoData) ;
			ObexHeaderCollection headers = headersWithOneByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void req_SpaceNotHeader_OneByte()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(OneByteNotHeader) ;
			ObexHeaderCollection headers = headersWithOneByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		public void req_SpaceJustEnough_FourByte()
		{
			// 8 is exactly the 3-byte prefix plus the 5-byte header.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(FourByteJustEnough) ;
			ObexHeaderCollection headers = headersWithFourByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;

			Assert.AreEqual(expectedFourByteResultLength, r.Length) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNotEnough_FourByte()
		{
			// 6 fits the identifier and two of the four value bytes.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(FourByteNotEnough) ;
			ObexHeaderCollection headers = headersWithFourByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void req_SpaceNoData_FourByte()
		{
			// 4 fits only the header identifier.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(FourByteNoData) ;
			ObexHeaderCollection headers = headersWithFourByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void req_SpaceNotHeader_FourByte()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(FourByteNotHeader) ;
			ObexHeaderCollection headers = headersWithFourByte() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void connectBytesBufferTooSmall()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);
			// PeerMru is set directly here, to 5, which is below the seven-byte connect prefix, so
			// even a Connect with no headers does not fit.
			factory.PeerMru = 5 ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, null, null);

			// The expected bytes show the connect layout: opcode 0x80, length 0x0007, then
			// version, flags and 0x0400, which matches the 1024 given to the constructor.
			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] { 0x80, 0x00, 0x07, 0x10, 0x00, 0x04, 0x00 }, r);
		}

		[Test]
		public void reqConn_SpaceEnough_ByteSeq()
		{
			// Connect adds four fixed bytes after the PDU prefix, so with the 9-byte header the
			// request is 7 + 9 = 16 bytes; 25 leaves room to spare.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(25) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, headers, null) ;

			Assert.AreEqual(16, r.Length) ;
			// don't check anything else.
		}
		[Test]
		public void reqConn_SpaceJustEnough_ByteSeq()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(16) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, headers, null) ;

			Assert.AreEqual(16, r.Length) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void reqConn_SpaceNotEnough_ByteSeq()
		{
			// 15 is one byte short of 16.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(15) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun,"Overrun buffer in creating PDU.")]
		public void reqConn_SpaceNoData_ByteSeq()
		{
			// OneByteEnough (10) is reused here only as a size: 7 + 3 holds the connect prefix and
			// the header prefix, but no data.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(OneByteEnough) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, headers, null) ;
		}
		[Test]
		[ExpectedException(exceptionOnOverrun, "Overrun buffer in creating PDU.")]
		public void reqConn_SpaceNotHeader_ByteSeq()
		{
			// 7 holds only the connect prefix.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(7) ;
			ObexHeaderCollection headers = headersWithByteSeq() ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.Connect, headers, null) ;
		}
		[Test]
		public void req_SpaceEnough_BodyStream()
		{
			// With a body stream and no headers, the body header has the same 3-byte prefix, so
			// all 6 stream bytes give 12. BodyStreamLength reports how many stream bytes went in.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceEnough) ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, null, bodyStream()) ;

			Assert.AreEqual(expectedResultLength, r.Length) ;
			Assert.AreEqual(6, r.BodyStreamLength) ;
		}
		[Test]
		public void req_SpaceJustEnough_BodyStream()
		{
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceJustEnough) ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, null, bodyStream()) ;

			Assert.AreEqual(expectedResultLength, r.Length) ;
			Assert.AreEqual(6, r.BodyStreamLength) ;
		}
		[Test]
		public void req_SpaceNotEnough_BodyStream()
		{
			// 11 leaves 11 - 3 - 3 = 5 body bytes. The stream is cut to fit with no exception,
			// unlike a fixed header of the same size.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotEnough) ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, null, bodyStream()) ;

			Assert.AreEqual(5, r.BodyStreamLength) ;
		}
		[Test]
		public void req_SpaceNoData_BodyStream()
		{
			// 6 leaves nothing after the two prefixes, so no body bytes are taken, again without
			// an exception.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNoData) ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, null, bodyStream()) ;

			Assert.AreEqual(0, r.BodyStreamLength) ;
		}
		[Test]
		public void req_SpaceNotHeader_BodyStream()
		{
			// 3 does not fit even the body header prefix; the result is still zero body bytes
			// rather than an exception.
			ObexPduFactory factory = Tests_Values.getPdusSmallPeer(SpaceNotHeader) ;

			ObexCreatedPdu r = factory.CreateRequest(
				ObexOpcode.PutFinal, null, bodyStream()) ;

			Assert.AreEqual(0, r.BodyStreamLength) ;
		}

		/// <summary>
		/// Runs the tests in sequence outside NUnit. Calls expected to throw sit in empty catch
		/// blocks, because ExpectedException applies only when NUnit runs the test, and those
		/// catches swallow any exception. The one-byte and four-byte cases are not called here.
		/// </summary>
		public void doAll()
		{
			this.VerifyTestSettings() ;
			req_SpaceEnough_BodyStream() ;
			req_SpaceEnough_ByteSeq() ;
			req_SpaceEnough_String() ;
			req_SpaceJustEnough_BodyStream() ;
			req_SpaceJustEnough_ByteSeq() ;
			req_SpaceJustEnough_String() ;
			req_SpaceNoData_BodyStream() ;
			try { req_SpaceNoData_ByteSeq() ; } catch {} ;
			try { req_SpaceNoData_String() ; } catch {} ;
			req_SpaceNotEnough_BodyStream() ;
			try { req_SpaceNotEnough_ByteSeq() ; } catch {} ;
			try { req_SpaceNotEnough_String() ; } catch {} ;
			req_SpaceNotHeader_BodyStream() ;
			try { req_SpaceNotHeader_ByteSeq() ; } catch {} ;
			try { req_SpaceNotHeader_String() ; } catch {} ;
			reqConn_SpaceEnough_ByteSeq() ;
			reqConn_SpaceJustEnough_ByteSeq() ;
			try { reqConn_SpaceNoData_ByteSeq() ; } catch {} ;
			try { reqConn_SpaceNotEnough_ByteSeq() ; } catch {} ;
			try { reqConn_SpaceNotHeader_ByteSeq() ; } catch {} ;
			try { connectBytesBufferTooSmall() ; } catch {} ;
		}
	}
}
