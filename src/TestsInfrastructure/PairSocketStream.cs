/*
 * Builds a real TCP connection over loopback so that tests get reads that block. StreamA is the
 * accepted server end and StreamB the client end.
 */
using System.Net;
using System.Net.Sockets;

namespace Obtario.TestsInfrastructure
{
    /// <summary>
    /// Two connected loopback TCP streams, whose reads really block until the other side writes.
    /// </summary>
    public class PairSocketStream
    {
        public NetworkStream StreamA { get; private set; }
        public NetworkStream StreamB { get; private set; }

        public PairSocketStream()
        {
            // Port 0 lets the system pick a free port. The listener is stopped once the single
            // connection has been accepted, and that connection stays open.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try {
                var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.Connect(listener.LocalEndpoint);
                Socket server = listener.AcceptSocket();
                StreamA = new NetworkStream(server, true);
                StreamB = new NetworkStream(client, true);
            } finally {
                listener.Stop();
            }
        }
    }
}
