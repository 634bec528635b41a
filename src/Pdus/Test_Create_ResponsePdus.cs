/*
 * Checks the exact bytes ObexPduFactory.CreateResponse produces, compared through
 * Tests_Values.Assert_AreEqual_Buffer. The overload taking a boolean adds the connect-response
 * fields when it is true. The three-argument form writes the headers and then the body stream
 * data. It removes each header it writes from the collection and leaves behind any that would push
 * the PDU past PeerMru.
 */
using System;
using System.IO ;
using NUnit.Framework;

using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
	[TestFixture]
	public class Test_Create_ResponsePdus
	{
		[Test]
		public void successNoHeaders()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);

			// Success with the final bit gives 0xA0, followed by a length of 3; this is the
			// shortest PDU, a prefix with nothing after it.
			ObexCreatedPdu r = factory.CreateResponse(false,
				ObexResponseCode.Success,
				null,
				null) ;

			Assert.AreEqual(0,r.BodyStreamLength) ;
			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] { 0xa0, 0x00, 0x03 },
				r);
		}

		[Test]
		public void successNoHeaders_ToConnect()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);

			// true makes this a connect response: four more bytes follow the prefix, with 0x0400
			// matching the 1024 given to the constructor, for a length of 7.
			ObexCreatedPdu r = factory.CreateResponse(true,
				ObexResponseCode.Success,
				null,
				null);

			Assert.AreEqual(0,r.BodyStreamLength) ;
			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] { 0xa0, 0x00, 0x07, 0x10, 0x00,
					0x04, 0x00,
				}, r);
		}

		[Test]
		public void successWithHeaders_ToConnect()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);

			ObexCreatedPdu r = factory.CreateResponse(true,
				ObexResponseCode.Success,
				null,
				null);

			Assert.AreEqual(0,r.BodyStreamLength) ;
			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] { 0xa0, 0x00, 0x07, 0x10, 0x00,
					0x04, 0x00,
				}, r);
		}

		[Test]
		public void continue_WithManyHeadersInclStream()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);
			factory.PeerMru = 1024 ;

			ObexHeaderCollection hs = new ObexHeaderCollection() ;
			hs.Add( ObexHeaderId.Name, "abc" );
			hs.Add( ObexHeaderId.Time_Iso8601, ObexHeaderConverter.DateTimeAsIso8601ByteSeq(
				new DateTime(2006,5,1,10,19,0,DateTimeKind.Local)));

			Stream bodySource = new MemoryStream(
				new byte[] { 0,1,2,3,4,5,6,7,8,9});

			ObexCreatedPdu r = factory.CreateResponse(
				ObexResponseCode.Continue,
				hs,
				bodySource);

			Assert.AreEqual(10,r.BodyStreamLength) ;
			// Count 0 shows that every header written is taken out of the collection.
			Assert.AreEqual(0,hs.Count) ;

			// The total is 45: a 3-byte prefix; Name at 3 + 8 (three UTF-16 characters plus a
			// two-byte terminator); the time header at 3 + its 15-character text; and the body at
			// 3 + 10 stream bytes.
			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] 
					{
						0x90, 0x00, 
						(byte)(3+11+18+13), // length
						0x01, 0x00, 
						(byte)(11), // length
						0,(byte)'a',0,(byte)'b',0,(byte)'c',
						0x00,0,
						0x44, 0x00, (byte)(18), // length
						(byte)'2',(byte)'0',(byte)'0',(byte)'6',(byte)'0',(byte)'5',(byte)'0',(byte)'1',(byte)'T',(byte)'1',(byte)'0',(byte)'1',(byte)'9',(byte)'0',(byte)'0',
						0x48, 0x00, (byte)(13), // length
						0,1,2,3,4,5,6,7,8,9
					}, r) ;
		}


		[Test]
		public void continue_WithManyHeadersOverflow()
		{
			ObexPduFactory factory = 
				new ObexPduFactory(1024);
			// 30 fits the prefix and the Name header (14 bytes), but adding the 18-byte time
			// header would make 32. So that header stays in hs, giving Count 1, and no exception
			// is thrown.
			factory.PeerMru = 30 ;

			ObexHeaderCollection hs = new ObexHeaderCollection() ;
			hs.Add( ObexHeaderId.Name, "abc" );
			hs.Add( ObexHeaderId.Time_Iso8601, ObexHeaderConverter.DateTimeAsIso8601ByteSeq(
				new DateTime(2006,5,1,10,19,0,DateTimeKind.Local)));

			ObexCreatedPdu r = factory.CreateResponse(
				ObexResponseCode.Continue,
				hs,
				null);

			Assert.AreEqual(0,r.BodyStreamLength) ;
			Assert.AreEqual(1,hs.Count) ;

			Tests_Values.Assert_AreEqual_Buffer(
				new byte[] {
											0x90, 0x00, 
											(byte)(3+11), // length
											0x01, 0x00, 
											(byte)(11), // length
											0,(byte)'a',0,(byte)'b',0,(byte)'c',(byte)0,(byte)0
						}, r) ;
		}
	}
}
