// Stand-in for a racing game, written from what the program reads of one: a process under the
// game's process name and the game's UDP packets.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace StandInGames
{
    /// <summary>
    /// A running game as the program sees it: a copy of /bin/sleep started under the game's
    /// process name, which sends the game's packets to 127.0.0.1 on the given port.
    /// </summary>
    public sealed class StandInGame : IDisposable
    {
        private readonly string folder;
        private readonly Process process;
        private readonly UdpClient client = new UdpClient();
        private readonly IPEndPoint target;

        public StandInGame(string processName, int port)
        {
            folder = Path.Combine(Path.GetTempPath(), "stand-in-game-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string executable = Path.Combine(folder, processName);
            File.Copy("/bin/sleep", executable);
            process = Process.Start(new ProcessStartInfo(executable, "600") { UseShellExecute = false });
            target = new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>The folder the game's executable runs from, its install folder.</summary>
        public string Folder => folder;

        public bool HasExited => process.HasExited;

        public void Send(byte[] packet)
        {
            client.Send(packet, packet.Length, target);
        }

        /// <summary>Ends the game's process, as quitting the game does.</summary>
        public void Exit()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Exit();
            process.Dispose();
            client.Close();
            Directory.Delete(folder, true);
        }
    }
}
