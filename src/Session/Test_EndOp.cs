using System;
using System.IO;
using NUnit.Framework;
using Obtario.TestsInfrastructure;
using ObexResponseCode = Obtario.Obex.Pdus.ObexResponseCode;
using ObexOpcode = Obtario.Obex.Pdus.ObexOpcode;
using ObexCreatedPdu = Obtario.Obex.Pdus.ObexCreatedPdu;

namespace Obtario.Obex.Tests.Session
{
    /// <summary>
    /// Checks the active-operation bookkeeping. No stream is needed because SetOp and EndOp never
    /// do any I/O here.
    /// </summary>
    [TestFixture]
    public class Test_EndOp
    {
        [Test]
        public void endSame()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start then End GET.
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream);
            // fine.
        }

        /// <summary>
        /// Ending when no operation is active throws by default.
        /// </summary>
        [Test]
        [ExpectedException(typeof(InvalidOperationException), "ExMsg_NoOpInProgress")]
        public void endTwiceDefaultStrictValue()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start then End GET.
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream);

            // Now End GET, and no op in progress is wrong.
            // (the default is strict, so throws)
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream);
            //

            Assert.Fail("should have thrown!");
        }

        /// <summary>
        /// When the strict flag is false, a second end with no operation active is ignored.
        /// </summary>
        [Test]
        public void endTwiceWNonStrict()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start then End GET.
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream);

            // Now End GET, and no op in progress is wrong.
            // but we specify lax.
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream, false);
        }

        [Test]
        [ExpectedException(typeof(InvalidOperationException), "ExMsg_NoOpInProgress")]
        public void endTwiceWStrict()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start then End GET.
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream);

            // Now End GET, and no op in progress is wrong.
            // specify strict
            obexSess.EndOp(ObexClientSession.ActiveOperation.GetStream, true);
        }

        /// <summary>
        /// Ending an operation other than the active one always throws, whatever the strict flag
        /// says.
        /// </summary>
        [Test]
        [ExpectedException(typeof(InvalidOperationException), "Internal error: Ending a non-active operation.")]
        public void endDifferent()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start a GET
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            // and end a PUT
            obexSess.EndOp(ObexClientSession.ActiveOperation.PutStream);
            //

            Assert.Fail("should have thrown!");
        }

        /// <summary>
        /// Lax mode only excuses a missing operation. It does not excuse a mismatched one.
        /// </summary>
        [Test]
        [ExpectedException(typeof(InvalidOperationException), "Internal error: Ending a non-active operation.")]
        public void endDifferentWNonStrict()
        {
            var obexSess = new ObexClientSession(null, 0x1000);

            // Start a GET
            obexSess.SetOp(ObexClientSession.ActiveOperation.GetStream);
            // and end a PUT
            obexSess.EndOp(ObexClientSession.ActiveOperation.PutStream, false);
            //

            Assert.Fail("should have thrown!");
        }

    }//class
}
