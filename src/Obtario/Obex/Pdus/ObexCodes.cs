namespace Obtario.Obex.Pdus
{
    /// <summary>
    /// Request opcodes, with the final bit where the request is complete in one packet.
    /// </summary>
    public enum ObexOpcode : byte
    {
        Connect = 0x80,
        ConnectPacket = 0x80,
        Disconnect = 0x81,
        Put = 0x82,
        PutFinal = 0x82,
        /// <summary>A Delete is a Put that carries no body.</summary>
        Delete = 0x82,
        PutNonFinal = 0x02,
        GetFinal = 0x83,
        SetPath = 0x85,
        Abort = 0xFF,
        FinalBitMask = 0x80,
    }

    /// <summary>
    /// Response codes, with the final bit set.
    /// </summary>
    public enum ObexResponseCode : byte
    {
        Continue = 0x90,
        Success = 0xA0,
        OK = 0xA0,
        BadRequest = 0xC0,
        NotFound = 0xC4,
        NotImplemented = 0xD1,
        /// <summary>
        /// Not sent by peers: stands for a directed Connect that the peer did not confirm.
        /// </summary>
        PeerUnsupportedService = 0xFE,
    }

    /// <summary>
    /// Header ids. The top two bits give the kind of value: 00 Unicode text, 01 byte sequence,
    /// 10 one byte, 11 four bytes.
    /// </summary>
    public enum ObexHeaderId : byte
    {
        Name = 0x01,
        Description = 0x05,
        UnusedUnicode = 0x30,
        /// <summary>
        /// The fixed bytes that some packets carry before their headers (Connect, SetPath).
        /// </summary>
        ProxyPreHeadersBytes = 0x7F,
        Type = 0x42,
        Time_Iso8601 = 0x44,
        Target = 0x46,
        Body = 0x48,
        EndOfBody = 0x49,
        Who = 0x4A,
        AuthResponse = 0x4E,
        ObjectClass = 0x4F,
        UnusedOneByte = 0xB0,
        Count = 0xC0,
        Length = 0xC3,
        ConnectionId = 0xCB,
        CreatorId = 0xCF,
    }

    public enum ObexPduType
    {
        Request,
        Response,
        ResponseToConnect,
    }
}
