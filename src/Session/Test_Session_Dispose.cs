/*
 * Checks what disposing an ObexClientSession does to its underlying stream and to a call in
 * progress. Sessions come from Test_Session_Put.Factory_ObexSessionBig. Dispose closes the stream
 * unless CloseInput was set to false beforehand, and a session used after Dispose throws
 * ObjectDisposedException. Two tests dispose the session from a delegate on another thread while
 * the test thread is blocked reading, and they expect that read to end with an IOException.
 */
using System;
using System.IO;
using System.Threading;
using NUnit.Framework;
using Obtario.TestsInfrastructure;
//
using ObexResponseCode = Obtario.Obex.Pdus.ObexResponseCode;
using ObexOpcode = Obtario.Obex.Pdus.ObexOpcode;

namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_Dispose
    {
        [Test]
        public void createNoDispose_CheckStreamOpen()
        {
            var mainStream = new MemoryStream();
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
            //
            var obexSess = Test_Session_Put.Factory_ObexSessionBig(mainStream);
            //
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
        }

        /// <summary>
        /// A closed MemoryStream reports false for both CanRead and CanWrite, which is how these
        /// tests tell that Dispose closed it.
        /// </summary>
        [Test]
        public void createDispose_CheckStreamClosed()
        {
            var mainStream = new MemoryStream();
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
            //
            var obexSess = Test_Session_Put.Factory_ObexSessionBig(mainStream);
            obexSess.Dispose();
            //
            Assert.IsFalse(mainStream.CanWrite);
            Assert.IsFalse(mainStream.CanRead);
        }

        [Test]
        public void createNoCloseInput_Dispose_CheckStreamNotClosed()
        {
            var mainStream = new MemoryStream();
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
            //
            var obexSess = Test_Session_Put.Factory_ObexSessionBig(mainStream);
            // Set before Dispose; with false, Dispose leaves the stream open.
            obexSess.CloseInput = false;
            obexSess.Dispose();
            //
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
        }

        [Test]
        [ExpectedException(typeof(ObjectDisposedException), "Cannot access a closed Stream.")]
        public void createDisposeCheckClosed()
        {
            var mainStream = new MemoryStream();
            Assert.IsTrue(mainStream.CanWrite);
            Assert.IsTrue(mainStream.CanRead);
            //
            var obexSess = Test_Session_Put.Factory_ObexSessionBig(mainStream);
            obexSess.Dispose();
            Assert.IsFalse(mainStream.CanWrite);
            Assert.IsFalse(mainStream.CanRead);
            //
            obexSess.SetPath("fred");
        }

        /// <summary>
        /// A three-byte 0x90 response with no headers, so the Get is not finished and reading its
        /// stream waits for more data from the peer.
        /// </summary>
        public static readonly byte[] GetResponseNoEnd
            = new byte[] { 0x90, 0x00, 0x03 };

        [Test]
        [ExpectedException(typeof(IOException), "Unable to read data from the transport connection: interrupted.")]
        public void disposeDuringGetStreamRead()
        {
            var to = new PairSocketStream();
            // The reply is written on the peer side first, so it is already waiting when the
            // session on StreamB reads it during Get.
            to.StreamA.Write(GetResponseNoEnd, 0, GetResponseNoEnd.Length);
            //
            ObexClientSession obexSess = Test_Session_Put.Factory_ObexSessionBig(to.StreamB);
            var stream = obexSess.Get(null);
            //
            AsyncCallback del = delegate
            {
                using (var mre = new ManualResetEvent(false))
                {
                    // Waiting on an event that is never set acts as a 100 ms delay, giving the
                    // test thread time to block in Read before Dispose runs.
                    mre.WaitOne(100, false);
                    obexSess.Dispose();
                    to.StreamA.Close();
                }
            };
            // BeginInvoke runs the delegate on a thread-pool thread. EndInvoke would rethrow any
            // exception the delegate raised.
            IAsyncResult ar = del.BeginInvoke(null, null, null);
            //
            byte[] buf = new byte[1024];
            // This call blocks until Dispose on the other thread interrupts it with the expected
            // IOException, so EndInvoke is not reached.
            stream.Read(buf, 0, buf.Length);
            //
            del.EndInvoke(ar);
        }

        [Test]
        [ExpectedException(typeof(IOException), "Unable to read data from the transport connection: interrupted.")]
        public void disposeDuringSetPath()
        {
            // No response is written to StreamA, so SetPath blocks waiting for one until the
            // delegate disposes the session.
            var to = new PairSocketStream();
            //
            ObexClientSession obexSess = Test_Session_Put.Factory_ObexSessionBig(to.StreamB);
            AsyncCallback del = delegate
            {
                using (var mre = new ManualResetEvent(false))
                {
                    mre.WaitOne(100, false);
                    obexSess.Dispose();
                    to.StreamA.Close();
                }
            };
            IAsyncResult ar = del.BeginInvoke(null, null, null);
            obexSess.SetPath("fred");
            //
            del.EndInvoke(ar);
        }
    }
}
