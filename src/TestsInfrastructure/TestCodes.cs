namespace Obtario.TestsInfrastructure
{
    /// <summary>Request opcodes, as the tests write them on the wire.</summary>
    public enum ObexOpCode : byte
    {
        Put = 0x02,
        Put_OrDone = 0x82,
    }

    /// <summary>Response codes with the final bit set.</summary>
    public enum ObexRcAndFinal : byte
    {
        Continue_Final = 0x90,
        Ok_Final = 0xA0,
        BadRequest_Final = 0xC0,
    }

    /// <summary>Header ids, as the tests write them on the wire.</summary>
    public enum ObexHeaderId : byte
    {
        Name = 0x01,
        Type = 0x42,
        Body = 0x48,
        EndOfBody = 0x49,
        Length_4B = 0xC3,
        ConnId = 0xCB,
    }
}

namespace Obtario.Obex.Tests
{
    /// <summary>Opcodes and response codes.</summary>
    public enum Oc : byte
    {
        Get = 0x03,
        Abort = 0xFF,
        NotImplemented = 0x51,
        ContinueFinal = 0x90,
        SuccessFinal = 0xA0,
    }

    public enum Feat : byte
    {
        Final = 0x80,
    }

    /// <summary>Header ids.</summary>
    public enum Hc : byte
    {
        Name = 0x01,
        Description = 0x05,
        Type = 0x42,
        Time = 0x44,
        Body = 0x48,
        EndOfBody = 0x49,
        Count = 0xC0,
        Time4Byte = 0xC4,
        ConnId = 0xCB,
    }
}
