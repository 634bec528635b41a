/*
 * Shows that ObexPduFactory returns one shared buffer from each CreateRequest call while its sizes
 * stay put, and sizes a new buffer when PeerMru, Mtu or ClearMtu changes. In each case shown, the
 * buffer length is the smaller of the MTU and the peer MRU, and the peer MRU starts at 255.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
    [TestFixture]
    public class Test_ReusableBufferAndMtu
    {
        [Test]
        public void showIsSingleBuffer()
        {
            byte[] expected = new byte[5];
            new Random().NextBytes(expected);
            ObexPduFactory f = new ObexPduFactory(/*mtu*/65535);
            ObexCreatedPdu pdu0 = f.CreateRequest(ObexOpcode.Disconnect);
            // Bytes written through the first PDU at offset 10 are read back through the second
            // PDU's buffer. They match only if both PDUs share one array, so a PDU's contents are
            // overwritten by the next CreateRequest.
            expected.CopyTo(pdu0.Buffer, 10);
            ObexCreatedPdu pdu1 = f.CreateRequest(ObexOpcode.GetFinal);
            byte[] actual = new byte[5];
            Array.Copy(pdu1.Buffer, 10, actual, 0, 5);
            Assert.AreEqual(expected, actual);
        }

        [Test]
        public void showNewBufferOnChangeOfPeerMru()
        {
            ObexPduFactory f = new ObexPduFactory(/*mtu*/65535);
            ObexCreatedPdu pdu0 = f.CreateRequest(ObexOpcode.Disconnect);
            // Without a peer MRU set, the 65535 MTU still yields 255 bytes.
            Assert.AreEqual(255, pdu0.Buffer.Length);
            f.PeerMru = 1024;
            ObexCreatedPdu pdu1 = f.CreateRequest(ObexOpcode.GetFinal);
            // The length is 1024, the smaller of 65535 and 1024, so the buffer was replaced rather
            // than reused.
            Assert.AreEqual(1024, pdu1.Buffer.Length);
        }

        [Test]
        public void showNewBufferOnChangeOfMtu()
        {
            ObexPduFactory f = new ObexPduFactory(/*mtu*/65535);
            f.PeerMru = 4096;
            ObexCreatedPdu pdu0 = f.CreateRequest(ObexOpcode.Disconnect);
            // The peer MRU of 4096 is below the 65535 MTU, so it sets the length.
            Assert.AreEqual(4096, pdu0.Buffer.Length);
            // First reduce the MTU, must always be allocated
            f.Mtu = 1024;
            ObexCreatedPdu pdu1a = f.CreateRequest(ObexOpcode.GetFinal);
            Assert.AreEqual(1024, pdu1a.Buffer.Length);
            // Even if the MTU falls to below the general default,
            // 255 bytes, we still allocate.
            f.Mtu = 255;
            ObexCreatedPdu pdu1b = f.CreateRequest(ObexOpcode.GetFinal);
            Assert.AreEqual(255, pdu1b.Buffer.Length);
            // Now clear the override, and we are back to remote's MRU.
            f.ClearMtu();
            ObexCreatedPdu pdu2 = f.CreateRequest(ObexOpcode.GetFinal);
            Assert.AreEqual(4096, pdu2.Buffer.Length);
        }

    }
}
