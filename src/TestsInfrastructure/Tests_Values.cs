/*
 * Shared helpers for the protocol tests: a byte-buffer comparison, and ObexPduFactory instances
 * built with chosen MRU values.
 */
using NUnit.Framework;
using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests
{
    public static class Tests_Values
    {
        public static void Assert_AreEqual_Buffer(byte[] expected, byte[] actual, int actualLength)
        {
            // Only the first actualLength bytes count, so actual may be a larger backing buffer
            // such as the one MemoryStream.GetBuffer returns; expected must match that length
            // exactly.
            Assert.AreEqual(expected.Length, actualLength, "buffer length");
            for (int i = 0; i < expected.Length; ++i) {
                Assert.AreEqual(expected[i], actual[i], "buffer byte at index " + i);
            }
        }

        public static void Assert_AreEqual_Buffer(byte[] expected, ObexCreatedPdu pdu)
        {
            Assert_AreEqual_Buffer(expected, pdu.Buffer, pdu.Length);
        }

        public static ObexPduFactory getPduF()
        {
            return getPduF(99);
        }

        public static ObexPduFactory getPduF(int localMru)
        {
            return new ObexPduFactory(localMru);
        }

        public static ObexPduFactory getPdusSmallPeer(int peerMru)
        {
            // Pairs a large local MRU of 4096 with the peer MRU the test chooses.
            ObexPduFactory pdus = new ObexPduFactory(4096);
            pdus.PeerMru = peerMru;
            return pdus;
        }
    }
}
