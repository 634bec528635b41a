/*
 * Tests how ObexPduFactory validates maximum packet sizes and how those sizes limit sending. Every
 * value given to CheckMru, the LocalMru, PeerMru and Mtu setters, or the factory-building helper
 * must lie between 1 and 65535, or an ArgumentException with one shared message is thrown. The
 * default factory from Tests_Values.getPduF starts with local MRU 99 and peer MRU 255. Setting one
 * MRU leaves the other alone. Setting an MTU lowers the send length and the send buffer size, and
 * ClearMtu puts them back to the peer MRU.
 */
using Obtario.Obex.Pdus;
using Obtario.TestsInfrastructure;
using System;
using NUnit.Framework;

namespace Obtario.Obex.Tests.Pdus
{
    [TestFixture]
    public class Test_MruValuesAndChecking
    {
        /// <summary>
        /// Largest value the check accepts; checkMax passes with it, while checkTooBig fails with
        /// 65536, one above it.
        /// </summary>
        const int MaxMru = 65535;
        const int ManyTooBigMru = 200000;
        const int aGoodMru = 1000;
        /// <summary>
        /// Negative, so it fails the lower bound just as zero does.
        /// </summary>
        const int aBadMru = -1;

        /// <summary>
        /// Builds a fresh factory on each call so every check runs on default state; CheckMru
        /// either returns or throws ArgumentException.
        /// </summary>
        void doTest_CheckMru(int value) {
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.CheckMru(value);
        }

        [Test]
        public void checkGood(){
            doTest_CheckMru(aGoodMru);
        }

        /// <summary>
        /// NUnit matches both the exception type and this exact message; the same text covers zero,
        /// negative and over-65535 values, so every bad-value test here expects it.
        /// </summary>
        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void checkZero(){
            doTest_CheckMru(0);
        }

        [Test]
        public void checkMax(){
            doTest_CheckMru(MaxMru);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException), 
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void checkTooBig(){
            doTest_CheckMru(65536);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void checkManyTooBig() {
            doTest_CheckMru(ManyTooBigMru);
        }

        [Test]
        public void localGood(){
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.LocalMru = aGoodMru;
            // The default factory holds 99 local and 255 peer; setting LocalMru must change only
            // the local field, so the untouched peer stays 255.
            Assert.AreEqual(aGoodMru, pdus.m_mruLocal);
            Assert.AreEqual(255, pdus.m_mruPeer);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void localBad() {
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.LocalMru = aBadMru;
            Assert.AreEqual(aBadMru, pdus.LocalMru);
        }

        [Test]
        public void peerGood(){
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.PeerMru = aGoodMru;
            Assert.AreEqual(aGoodMru, pdus.m_mruPeer);
            // Mirror of localGood: the local value keeps its default 99.
            Assert.AreEqual(99, pdus.m_mruLocal);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void peerBad() {
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.PeerMru = aBadMru;
            Assert.AreEqual(aBadMru, pdus.PeerMru);
        }

        [Test]
        public void cntrGood(){
            // The value given to getPduF ends up in the local MRU field and goes through the same
            // range check as the setters, as cntrBad shows.
            ObexPduFactory pdus = Tests_Values.getPduF(aGoodMru);
            Assert.AreEqual(aGoodMru, pdus.m_mruLocal);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void cntrBad() {
            ObexPduFactory pdus = Tests_Values.getPduF(aBadMru);
            Assert.AreEqual(aBadMru, pdus.m_mruLocal);
        }


        [Test]
        public void mtuSmaller(){
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.PeerMru = 2000;
            Assert.AreEqual(2000, pdus.MaxSendPduLength);
            byte[] sendBuf0 = pdus.GetSendBuffer();
            Assert.AreEqual(2000, sendBuf0.Length);

            // An MTU of 1000, below the peer MRU of 2000, lowers both the send length and the size
            // of the buffer GetSendBuffer returns.
            pdus.Mtu = aGoodMru;
            Assert.AreEqual(aGoodMru, pdus.MaxSendPduLength);
            byte[] sendBuf1 = pdus.GetSendBuffer();
            Assert.AreEqual(aGoodMru, sendBuf1.Length);

            // The MTU only limits sending; both MRU values keep what they held before.
            Assert.AreEqual(99, pdus.LocalMru);
            Assert.AreEqual(2000, pdus.PeerMru);
        }

        [Test]
        public void mtuSetAndReset(){
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.PeerMru = 2000;
            Assert.AreEqual(2000, pdus.MaxSendPduLength);
            byte[] sendBuf0 = pdus.GetSendBuffer();
            Assert.AreEqual(2000, sendBuf0.Length);

            pdus.Mtu = aGoodMru;
            Assert.AreEqual(aGoodMru, pdus.MaxSendPduLength);
            byte[] sendBuf1 = pdus.GetSendBuffer();
            Assert.AreEqual(aGoodMru, sendBuf1.Length);

            // ClearMtu removes the limit, so the send length goes back to the peer MRU of 2000.
            pdus.ClearMtu();
            Assert.AreEqual(2000, pdus.MaxSendPduLength);
            byte[] sendBuf00 = pdus.GetSendBuffer();
            Assert.AreEqual(2000, sendBuf00.Length);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void mtuBad() {
            ObexPduFactory pdus = Tests_Values.getPduF();
            // The Mtu setter applies the same range check as the MRU setters.
            pdus.Mtu = aBadMru;
            Assert.Fail("should have thrown!");
            Assert.AreEqual(aBadMru, pdus.Mtu);
        }

        [Test]
        [ExpectedException(typeof(ArgumentException),
            "Illegal Maximum packet size value, being zero, negative, or greater than 65535.")]
        public void mtuZero() {
            ObexPduFactory pdus = Tests_Values.getPduF();
            pdus.Mtu = 0;
            Assert.Fail("should have thrown!");
        }
    }
}
