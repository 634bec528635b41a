/*
 * Drives an ObexClientSession over in-memory streams. Each test preloads the server's replies into
 * a read-only input stream, runs client operations, then compares every byte the client wrote
 * against the expected requests. PairOfStream joins the two streams, so the session reads replies
 * from one and writes requests to the other.
 */
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_SetPath_GetTo
    {
        [Test]
        public void setPath_wConnId()
        {
            var outs = new MemoryStream(64);
            var ins = new MemoryStream(new byte[] { 0xA0, 0x00, 0x03 }, false);
            ObexClientSession sess = Test_Session_Put.Factory_ObexSessionBig(new PairOfStream(ins, outs));
            // With a connection id set, the session adds it as a header right after the SetPath
            // flags, as the expected bytes below show.
            sess.ConnectionId = 0x7F;

            sess.SetPath("ab");

            // SetPath 0x85, length 3 + 2 + 5 + 9 = 19; flags 0x02 (don't create) and constants 0;
            // then ConnectionId and the Name "ab" in UTF-16 with its terminator.
            byte[] expected = {
                0x85, 0x00, 0x13, 0x02, 0x00,
                0xCB, 0x00, 0x00, 0x00, 0x7F,
                0x01, 0x00, 0x09, 0x00, (byte)'a', 0x00, (byte)'b', 0x00, 0x00,
            };
            Tests_Values.Assert_AreEqual_Buffer(expected, outs.GetBuffer(), (int)outs.Length);
        }

        [Test]
        public void setPath_afterRefusedDelete()
        {
            var outs = new MemoryStream(64);
            // The first three bytes answer the Delete with 0xC4, and the next three answer the
            // SetPath.
            var ins = new MemoryStream(new byte[] { 0xC4, 0x00, 0x03, 0xA0, 0x00, 0x03 }, false);
            ObexClientSession sess = Test_Session_Put.Factory_ObexSessionBig(new PairOfStream(ins, outs));

            // The refusal ends the Delete, so the session takes the next operation.
            var ex = Assert.Throws<ObexResponseException>(() => sess.Delete("a"));
            Assert.AreEqual("Unexpected OBEX response code: 0xC4 (NotFound).", ex.Message);
            // With a null name and no connection id, SetPath still sends a Name header, of length
            // 3 with no text, as the second request below shows.
            sess.SetPath(null);

            byte[] expected = {
                0x82, 0x00, 0x0A, 0x01, 0x00, 0x07, 0x00, (byte)'a', 0x00, 0x00,
                0x85, 0x00, 0x08, 0x02, 0x00, 0x01, 0x00, 0x03,
            };
            Tests_Values.Assert_AreEqual_Buffer(expected, outs.GetBuffer(), (int)outs.Length);
        }

        [Test]
        public void getTo_ManyPackets()
        {
            // Each Body header length counts its three-byte prefix, so lengths 5, 6 and 4 carry 2,
            // 3 and 1 data bytes, which together give 1 to 6.
            byte[] responses = {
                (byte)Oc.ContinueFinal, 0, 8, (byte)Hc.Body, 0, 5, 1, 2,
                (byte)Oc.ContinueFinal, 0, 9, (byte)Hc.Body, 0, 6, 3, 4, 5,
                (byte)Oc.SuccessFinal, 0, 7, (byte)Hc.EndOfBody, 0, 4, 6,
            };
            var outs = new MemoryStream(64);
            var ins = new MemoryStream(responses, false);
            ObexClientSession sess = Test_Session_GetStream.Factory_ObexSessionBig(new PairOfStream(ins, outs));
            var destination = new MemoryStream();

            sess.GetTo(destination, null);

            Assert.AreEqual(new byte[] { 1, 2, 3, 4, 5, 6 }, destination.ToArray());
            // With no name given, every Get is a bare three-byte final request, one for each reply
            // received.
            byte[] expectedRequests = {
                (byte)Oc.Get | (byte)Feat.Final, 0, 3,
                (byte)Oc.Get | (byte)Feat.Final, 0, 3,
                (byte)Oc.Get | (byte)Feat.Final, 0, 3,
            };
            Tests_Values.Assert_AreEqual_Buffer(expectedRequests, outs.GetBuffer(), (int)outs.Length);
        }
    }
}
