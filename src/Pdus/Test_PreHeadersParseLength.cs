/*
 * Asks the shared test factory, for every byte code 0 to 255, how many bytes of fixed fields come
 * before the headers in each PDU type. Responses expect none. Requests expect four for Connect,
 * two for SetPath and none for any other opcode. Responses to Connect expect four for every code.
 */
using NUnit.Framework;
using Obtario.Obex.Pdus;

namespace Obtario.Obex.Tests.Pdus
{
    [TestFixture]
    public class Test_PreHeadersParseLength
    {
        [Test]
        public void responseAll()
        {
            for (int c = 0; c < 256; ++c) {
                int len = Tests_Values.getPduF().GetPreHeadersParseLength(ObexPduType.Response, (byte)c);
                Assert.AreEqual(0, len, "@ code=0x"+c.ToString("X"));
            }
        }

        [Test]
        public void requestAll()
        {
            for (int c = 0; c < 256; ++c) {
                int len = Tests_Values.getPduF().GetPreHeadersParseLength(ObexPduType.Request, (byte)c);
                // The int loop value is compared with the byte opcode, so each of the 256 codes is
                // checked once against its expected length.
                if (c == (byte)ObexOpcode.ConnectPacket) {
                    Assert.AreEqual(4, len, "@ code=0x"+c.ToString("X"));
                } else if (c == (byte)ObexOpcode.SetPath) {
                    Assert.AreEqual(2, len, "@ code=0x"+c.ToString("X"));
                } else {
                    Assert.AreEqual(0, len, "@ code=0x"+c.ToString("X"));
                }
            }
        }

        [Test]
        public void responseToConnect_Success()
        {
            for (int c = 0; c < 256; ++c) {
                // Every pass sends the Success code, and c appears only in the failure message, so
                // the loop repeats one check 256 times.
                int len = Tests_Values.getPduF().GetPreHeadersParseLength(ObexPduType.ResponseToConnect, /*code*/ (byte)ObexResponseCode.Success);
                Assert.AreEqual(4, len, "@ code=0x" + c.ToString("X"));
            }
        }

        [Test]
        public void responseToConnectAll()
        {
            for (int c = 0; c < 256; ++c) {
                int len = Tests_Values.getPduF().GetPreHeadersParseLength(ObexPduType.ResponseToConnect, (byte)c);
                // Four is expected even for failure codes, so an unsuccessful Connect response is
                // parsed with the same fixed fields as a successful one.
                Assert.AreEqual(4, len, "@ code=0x" + c.ToString("X"));
            }
        }

    }
}
