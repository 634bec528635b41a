using System.Net;

namespace Obtario.Obex.Pdus
{
    /// <summary>
    /// A packet ready to send: the first Length bytes of Buffer, holding BodyStreamLength bytes
    /// taken from a body stream.
    /// </summary>
    public class ObexCreatedPdu
    {
        public byte[] Buffer { get; private set; }
        public int Length { get; private set; }
        public int BodyStreamLength { get; private set; }

        internal ObexCreatedPdu(byte[] buffer, int length, int bodyStreamLength)
        {
            Buffer = buffer;
            Length = length;
            BodyStreamLength = bodyStreamLength;
        }
    }

    /// <summary>
    /// A received packet: its code byte, its headers (null when it has none), and how many
    /// bytes of the input followed it.
    /// </summary>
    public class ObexParsedPdu
    {
        public byte Code { get; private set; }
        public ObexHeaderCollection Headers { get; private set; }
        public int ExtraLength { get; private set; }

        internal ObexParsedPdu(byte code, ObexHeaderCollection headers, int extraLength)
        {
            Code = code;
            Headers = headers;
            ExtraLength = extraLength;
        }
    }

    public class ObexParsedResponsePdu : ObexParsedPdu
    {
        public ObexResponseCode ResponseCode { get { return (ObexResponseCode)Code; } }

        internal ObexParsedResponsePdu(byte code, ObexHeaderCollection headers, int extraLength)
            : base(code, headers, extraLength)
        {
        }
    }

    /// <summary>
    /// Thrown when a packet cannot hold what must go in it.
    /// </summary>
    public class ObexCreateTooLongException : ProtocolViolationException
    {
        public ObexCreateTooLongException(string message)
            : base(message)
        {
        }
    }
}
