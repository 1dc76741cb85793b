// Stand-in for a game's remote telemetry on UDP, written from what the program sends and reads:
// a handshake, a subscription that the game answers with update packets, and a dismiss.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandInGames
{
    /// <summary>
    /// Listens on 127.0.0.1 at the game's port. A request's third int is its operation: 0 is
    /// answered with the handshake response, 1 subscribes the sender to Send's updates, 3 ends
    /// the subscription. The packets' bytes come in the game's own layout.
    /// </summary>
    public sealed class RemoteTelemetryServer : IDisposable
    {
        private readonly UdpClient server;
        private readonly byte[] handshakeResponse;
        private readonly Thread thread;
        private volatile IPEndPoint subscriber;

        public RemoteTelemetryServer(int port, byte[] handshakeResponse)
        {
            this.handshakeResponse = handshakeResponse;
            server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            thread = new Thread(Answer) { IsBackground = true, Name = "remote telemetry" };
            thread.Start();
        }

        /// <summary>Sends an update to the subscriber; false while none is subscribed.</summary>
        public bool Send(byte[] update)
        {
            IPEndPoint to = subscriber;
            if (to == null)
            {
                return false;
            }
            server.Send(update, update.Length, to);
            return true;
        }

        private void Answer()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = server.Receive(ref from);
                    int operation = request.Length >= 12 ? BitConverter.ToInt32(request, 8) : -1;
                    if (operation == 0)
                    {
                        server.Send(handshakeResponse, handshakeResponse.Length, from);
                    }
                    else if (operation == 1)
                    {
                        subscriber = from;
                    }
                    else if (operation == 3)
                    {
                        subscriber = null;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                // Closed by Dispose.
            }
        }

        public void Dispose()
        {
            server.Close();
            thread.Join(1000);
        }
    }
}
