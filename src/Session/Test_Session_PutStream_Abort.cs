/*
 * Checks what an OBEX Put sends when it is aborted, and how the put stream behaves afterwards.
 * Each test connects an ObexClientSession to a stream pair. The read side of the pair replays
 * canned server responses, and the write side is a MemoryStream that captures every byte the
 * client sends. After driving the put stream, each test compares the captured bytes with a
 * hand-built packet sequence. Two tests run Write and Abort on different threads through the
 * nested AsyncWriter and AsyncAborter. They line the calls up with a 100 ms pause and the pair's
 * BlockNextReadUntilWriteCount.
 */
using System;
using System.IO;
using System.Threading;

using NUnit.Framework;
using Obtario.Obex;
using Obtario.TestsInfrastructure;


namespace Obtario.Obex.Tests.Session
{
    [TestFixture]
    public class Test_Session_PutStream_Abort
    {

        [Test]
        public void simple()
        {
            // The client sends three packets: a header-less Put of length 3, a Put carrying the
            // data, and a bare Abort. The second Put's length is 0x10 = 16: 3 bytes of opcode and
            // length, plus the 13-byte Body header (1 id byte + 2 length bytes + 10 data bytes,
            // and 0x0D = 13).
            byte[] expectedClientBytes = new byte[]
            {
                0x02, 0x00, 0x03,

                0x02,
                0x00, 0x10, // length
                // headers
                0x48, // Body
                0x00, 0x0D,
                1,2,3,4,5,
                6,7,8,9,10,

                0xFF, 0x00, 0x03, // Abort
            };
            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            // There is one canned reply per client packet, in order. Per OBEX, 0x90 is Continue
            // and answers each Put, and 0xA0 is Success and answers the Abort. If there were fewer
            // replies, the client would run out of input while reading.
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0x90, 0x00, 0x03,
                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            // Responses are read from serverToClient and everything the client writes lands in
            // clientToServer, which is the stream the assertion inspects.
            Stream peerAPair = new PairOfStream(serverToClient, clientToServer);
            ObexClientSession obexSess = new ObexClientSession(peerAPair, 0x10);

            ObexPutStream putStm = obexSess.Put(null);
            // The expected bytes show the Body packet before the Abort, so the ten bytes must
            // reach the wire at the Flush below rather than being dropped by Abort.
            putStm.Write(dataToSend, 0, dataToSend.Length);
            putStm.Flush(); // because obexlib requires it
            putStm.Abort(); // ACTION: Abort

            // GetBuffer returns the whole backing array, which can be longer than the written data
            // (capacity 64), so only the first Length bytes are compared.
            byte[] actualClientBytes = clientToServer.GetBuffer();
            int actualCount = (int)clientToServer.Length;

            Tests_Values.Assert_AreEqual_Buffer(
                expectedClientBytes, actualClientBytes, actualCount);
        }

        [Test]
        public void simpleWithReason()
        {
            // Setting ConnectionId adds a 5-byte ConnectionId header (id + 4-byte value) to the
            // first Put, giving 3 + 5 = 8. The Abort length 0x17 = 23 is 3 + 5 + 15, where the
            // Description header is 3 bytes plus 12 bytes of text: five UTF-16 characters of 2
            // bytes each plus a 2-byte terminator.
            byte[] expectedClientBytes = new byte[]
            {
                0x02, 0x00, 0x08, // Length=8
                0xCB, // ConnectionId
                0x00, 0x00, 0x00, 0x7F,

                0x02,
                0x00, 0x10, // length

                // headers
                0x48, // Body
                0x00, 0x0D,
                1,2,3,4,5,
                6,7,8,9,10,

                0xFF, // Abort
                0x00, 0x17, // length

                0xCB, // ConnectionId
                0x00, 0x00, 0x00, 0x7F,

                0x05, // Description
                0x00, 0x0F, // length
                // value 'splat' in NULL-terminated UTF-16, big-endian
                0x00, 0x73, 0x00, 0x70, 0x00, 0x6C, 0x00, 0x61, 0x00, 0x74, 0x00, 0x00,
            };
            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0x90, 0x00, 0x03,
                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            Stream peerAPair = new PairOfStream(serverToClient, clientToServer);
            ObexClientSession obexSess = new ObexClientSession(peerAPair, 0x10);
            // The value 0x7F is what appears big-endian as 00 00 00 7F in the ConnectionId headers
            // of both the first Put and the Abort.
            obexSess.ConnectionId = 0x7F;


            ObexPutStream putStm = obexSess.Put(null);
            putStm.Write(dataToSend, 0, dataToSend.Length);
            putStm.Flush(); // because obexlib requires it
            // Passing a reason string is what adds the Description header to the Abort packet.
            putStm.Abort("splat"); // ACTION: Abort

            byte[] actualClientBytes = clientToServer.GetBuffer();
            int actualCount = (int)clientToServer.Length;

            Tests_Values.Assert_AreEqual_Buffer(
                expectedClientBytes, actualClientBytes, actualCount);
        }

        [Test]
        public void simpleWithReasonOnParent()
        {
            // The bytes are identical to simpleWithReason, so aborting through the session must
            // produce the same Abort packet as aborting through the put stream.
            byte[] expectedClientBytes = new byte[]
            {
                0x02, 0x00, 0x08, // Length=8
                0xCB, // ConnectionId
                0x00, 0x00, 0x00, 0x7F,

                0x02,
                0x00, 0x10, // length

                // headers
                0x48, // Body
                0x00, 0x0D,
                1,2,3,4,5,
                6,7,8,9,10,

                0xFF, // Abort
                0x00, 0x17, // length

                0xCB, // ConnectionId
                0x00, 0x00, 0x00, 0x7F,

                0x05, // Description
                0x00, 0x0F, // length
                // value 'splat' in NULL-terminated UTF-16, big-endian
                0x00, 0x73, 0x00, 0x70, 0x00, 0x6C, 0x00, 0x61, 0x00, 0x74, 0x00, 0x00,
            };
            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0x90, 0x00, 0x03,
                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            Stream peerAPair = new PairOfStream(serverToClient, clientToServer);
            ObexClientSession obexSess = new ObexClientSession(peerAPair, 0x10);
            obexSess.ConnectionId = 0x7F;

            ObexPutStream putStm = obexSess.Put(null);
            putStm.Write(dataToSend, 0, dataToSend.Length);
            putStm.Flush(); // because obexlib requires it
            // The Abort is issued on the session rather than on putStm, and it still ends the
            // active put.
            obexSess.Abort("splat"); // ACTION: Abort

            byte[] actualClientBytes = clientToServer.GetBuffer();
            int actualCount = (int)clientToServer.Length;

            Tests_Values.Assert_AreEqual_Buffer(
                expectedClientBytes, actualClientBytes, actualCount);
        }

        /// <summary>
        /// The test passes only if the second Write throws ObjectDisposedException. Assert.Fail
        /// throws a different exception type, so reaching it fails the test.
        /// </summary>
        [Test]
        [ExpectedException(typeof(System.ObjectDisposedException))]
        public void simpleWriteAfterAbort()
        {
            // Taking action during Aborting is tested in {abortDuringWrite|forceWriteDuringAbort} tests.

            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0x90, 0x00, 0x03,
                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            Stream peerAPair = new PairOfStream(serverToClient, clientToServer);
            ObexClientSession obexSess = new ObexClientSession(peerAPair, 0x10);

            ObexPutStream putStm = obexSess.Put(null);
            putStm.Write(dataToSend, 0, dataToSend.Length);
            putStm.Flush(); // because obexlib requires it
            putStm.Abort(); // ACTION: Abort

            putStm.Write(dataToSend, 0, dataToSend.Length);

            Assert.Fail("should have thrown!");
        }

        [Test]
        public void abortDuringWrite()
        {
            byte[] expectedClientBytes = new byte[]
            {
                0x02, 0x00, 0x03,

                0x02,
                0x00, 0x10, // length
                // headers
                0x48, // Body
                0x00, 0x0D,
                1,2,3,4,5,
                6,7,8,9,10,

                0xFF, 0x00, 0x03, // Abort
            };
            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0x90, 0x00, 0x03,
                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            CanBlockReadUntilNWritesPairOfStream peerAPair = new CanBlockReadUntilNWritesPairOfStream(serverToClient, clientToServer);
            // The session's settings come from Test_Session_Put.Factory_ObexSessionSmallBoth, not
            // from the constructor used in the earlier tests.
            ObexClientSession obexSess = Test_Session_Put.Factory_ObexSessionSmallBoth(peerAPair);

            ObexPutStream putStm = obexSess.Put(null);
            // This is set after Put(null) and before the writer starts, so it governs the reads
            // made by the following Write and Abort.
            peerAPair.BlockNextReadUntilWriteCount(2);

            AsyncWriter asyncWriter = new AsyncWriter();
            asyncWriter.m_ps = putStm;
            EventHandler runner = new EventHandler(asyncWriter.Run);
            // BeginInvoke runs the write on a thread-pool thread, so the main thread is free to
            // call Abort while that Write is still in progress.
            IAsyncResult runResult = runner.BeginInvoke(this, new EventArgs(), null, null);

            using (ManualResetEvent sleeper = new ManualResetEvent(false))
            {
                // The event is never set, so this is a plain 100 ms wait that gives the other
                // thread time to start its call. The test depends on that timing.
                sleeper.WaitOne(100, false);
            }

            putStm.Abort(); // ACTION: Abort
            // EndInvoke waits for the writer thread to finish and rethrows any exception from its
            // Write. The test therefore also requires the interrupted Write to complete without
            // throwing.
            runner.EndInvoke(runResult);

            byte[] actualClientBytes = clientToServer.GetBuffer();
            int actualCount = (int)clientToServer.Length;

            Tests_Values.Assert_AreEqual_Buffer(
                expectedClientBytes, actualClientBytes, actualCount);
        }

        [Test]
        [ExpectedException(typeof(System.InvalidOperationException), "ExMsg_AbortingInProgress")]
        public void forceWriteDuringAbort()
        {
            // Only the header-less Put and the Abort appear, so the rejected Write must put no
            // Body packet on the wire.
            byte[] expectedClientBytes = new byte[]
            {
                0x02, 0x00, 0x03,

                0xFF, 0x00, 0x03, // Abort
            };
            byte[] dataToSend = new byte[]
            {
                1,2,3,4,5,
                6,7,8,9,10,
            };

            MemoryStream clientToServer = new MemoryStream(64);
            // There are only two replies, one for the Put and one for the Abort, because no data
            // packet is expected.
            byte[] serverToClientBytes = new byte[]
            {
                0x90, 0x00, 0x03,

                0xA0, 0x00, 0x03,
            };
            MemoryStream serverToClient = new MemoryStream(serverToClientBytes, false);
            CanBlockReadUntilNWritesPairOfStream peerAPair = new CanBlockReadUntilNWritesPairOfStream(serverToClient, clientToServer);
            ObexClientSession obexSess = Test_Session_Put.Factory_ObexSessionSmallBoth(peerAPair);

            ObexPutStream putStm = obexSess.Put(null);
            peerAPair.BlockNextReadUntilWriteCount(2);

            AsyncAborter asyncAborter = new AsyncAborter();
            asyncAborter.m_ps = putStm;
            EventHandler runner = new EventHandler(asyncAborter.Run);
            IAsyncResult runResult = runner.BeginInvoke(this, new EventArgs(), null, null);

            using (ManualResetEvent sleeper = new ManualResetEvent(false))
            {
                sleeper.WaitOne(100, false);
            }

            try
            { 
                // This Write runs while the aborter thread's Abort is still in progress. It must
                // throw InvalidOperationException with the message given in the ExpectedException
                // attribute.
                putStm.Write(dataToSend, 0, dataToSend.Length);
            }
            catch (InvalidOperationException)
            {
                // Releasing the pair lets the aborter thread's pending read continue, so EndInvoke
                // can return instead of waiting forever.
                peerAPair.Release();
                runner.EndInvoke(runResult);
                byte[] actualClientBytes = clientToServer.GetBuffer();
                int actualCount = (int)clientToServer.Length;
                Tests_Values.Assert_AreEqual_Buffer(
                    expectedClientBytes, actualClientBytes, actualCount);
                // The rethrow hands the caught exception back to the ExpectedException check after
                // the byte comparison has passed. If Write does not throw, no exception escapes
                // and the test fails.
                throw;
            }
        }

        // Writes to the put stream from a separate thread.
        class AsyncWriter
        {
            /// <summary>
            /// The put stream that Run writes to; the test sets it before starting the thread.
            /// </summary>
            public ObexPutStream m_ps;

            /// <summary>
            /// The signature matches EventHandler so that the method can be started asynchronously
            /// with BeginInvoke. The data matches the Body bytes that abortDuringWrite expects.
            /// </summary>
            public void Run(object sender, EventArgs e)
            {
                byte[] dataToSend = new byte[]
                {
                    1,2,3,4,5,
                    6,7,8,9,10,
                };
                m_ps.Write(dataToSend, 0, dataToSend.Length);
            }
        }

        // Aborts the put stream from a separate thread,
        // so that a write can be attempted while the Abort is in progress.
        class AsyncAborter
        {
            public ObexPutStream m_ps;

            public void Run(object sender, EventArgs e)
            {
                // This call does not return until the test releases the pair, so its Abort stays
                // in progress while the main thread tries to write.
                m_ps.Abort();
            }
        }
    }
}
