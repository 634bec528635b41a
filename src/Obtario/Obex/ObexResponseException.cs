using System;
using Obtario.Obex.Pdus;

namespace Obtario.Obex
{
    /// <summary>
    /// The peer answered a request with a response code that ends the operation.
    /// </summary>
    public class ObexResponseException : Exception
    {
        public ObexResponseCode ResponseCode { get; private set; }

        public ObexResponseException(ObexResponseCode code)
            : base("Unexpected OBEX response code: 0x" + ((byte)code).ToString("X2") + " (" + code + ").")
        {
            ResponseCode = code;
        }
    }

    public static class ObexConstant
    {
        public static class Target
        {
            /// <summary>
            /// The Folder Browsing service's UUID, F9EC7BC4-953C-11D2-984E-525400DC9E09.
            /// </summary>
            public static readonly byte[] FolderBrowsing = {
                0xF9, 0xEC, 0x7B, 0xC4, 0x95, 0x3C, 0x11, 0xD2,
                0x98, 0x4E, 0x52, 0x54, 0x00, 0xDC, 0x9E, 0x09 };
        }
    }
}
