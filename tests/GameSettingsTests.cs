using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using UnityEngine;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    /// <summary>
    /// A game's UDP port and forwarding target saved in the UDP_Config ini files, and a recorded
    /// session replayed into the running game's reader; GRID Legends played by the stand-in game.
    /// </summary>
    public class GameSettingsTests
    {
        /// <summary>
        /// Any port inside the accepted range works here; it only has to differ from the default
        /// 20777 that the refusal test expects to stay in place.
        /// </summary>
        private const int SavedPort = 20931;

        /// <summary>
        /// UDP_Receive.ini and the per-game GridL.ini are both read from this folder, and
        /// DeleteConfig removes it recursively between tests.
        /// </summary>
        private static readonly string ConfigFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvelin SimSports", "RaceHub", "UDP_Config");

        [Fact]
        public void AGamesUdpPortIsSavedInTheIniFileAndTheNextStartListensOnIt()
        {
            try
            {
                using (new ProgramRun())
                {
                    Assert.Equal(PortResult.Success, GlobalData.SetUDPReceivePort(Sim_ID.GridL, SavedPort));
                    // The file is read straight after the call, so SetUDPReceivePort has to write
                    // it before returning.
                    string ini = File.ReadAllText(Path.Combine(ConfigFolder, "UDP_Receive.ini"));
                    Assert.Contains("[GridL]", ini);
                    Assert.Contains("port = 20931", ini);
                }
                // This second run is a fresh start: it can only receive on 20931 if it read that
                // port back from UDP_Receive.ini.
                using (new ProgramRun())
                using (var game = new StandInGame("gridlegends", SavedPort))
                {
                    // Until polls, and the packet is sent again on every poll because the reader
                    // may not be bound when the first one goes out; the message shows the running
                    // sim and connection state if an RPM of 4100 never arrives.
                    Assert.True(Until(() =>
                    {
                        game.Send(Packet(4100));
                        return GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 4100;
                    }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo}");
                }
            }
            finally
            {
                DeleteConfig();
            }
        }

        [Fact]
        public void APortOutOfRangeOrForwardedToOnThisMachineIsRefusedAndNotSaved()
        {
            try
            {
                using (new ProgramRun())
                {
                    // 1023 and 65536 lie just outside the accepted range, one below it and one
                    // above it.
                    Assert.Equal(PortResult.OutOfRange, GlobalData.SetUDPReceivePort(Sim_ID.GridL, 1023));
                    Assert.Equal(PortResult.OutOfRange, GlobalData.SetUDPReceivePort(Sim_ID.GridL, 65536));
                    // A game that is not read over UDP gets NotUsingUDP instead of a range check.
                    Assert.Equal(PortResult.NotUsingUDP, GlobalData.SetUDPReceivePort(Sim_ID.AC, SavedPort));
                    // Once a forwarding target on this machine uses 20931, the same port can no
                    // longer be chosen for receiving.
                    GlobalData.AddUDPForwarding(Sim_ID.GridL, Forwarding(SavedPort));
                    Assert.Equal(PortResult.UsedForForwarding, GlobalData.SetUDPReceivePort(Sim_ID.GridL, SavedPort));
                    // None of the three refusals writes UDP_Receive.ini, and the receive port
                    // keeps its default of 20777.
                    Assert.False(File.Exists(Path.Combine(ConfigFolder, "UDP_Receive.ini")));
                    Assert.Equal(20777, GlobalData.GetUDPinfo(Sim_ID.GridL).UDP_Port);
                }
            }
            finally
            {
                DeleteConfig();
            }
        }

        /// <summary>
        /// The saved target is forwarded to after the next start; once removed it is gone from the
        /// file and the packets after it are no longer forwarded.
        /// </summary>
        [Fact]
        public void AForwardPortIsSavedAndFollowedUntilItIsRemoved()
        {
            // Port 0 lets the system pick a free loopback port, which is read back on the next
            // line, so the forwarding target does not clash with another listener.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                UDPForwarding forwarding = Forwarding(port);
                try
                {
                    using (new ProgramRun())
                    {
                        // The forwarding is written to GridL.ini at once, with the listener's port
                        // in its port line.
                        Assert.Equal(PortResult.Success, GlobalData.AddUDPForwarding(Sim_ID.GridL, forwarding).result);
                        Assert.Contains("port = " + port, File.ReadAllText(Path.Combine(ConfigFolder, "GridL.ini")));
                    }
                    using (new ProgramRun())
                    using (var game = new StandInGame("gridlegends", GlobalData.GetUDPinfo(Sim_ID.GridL).UDP_Port))
                    {
                        // Any datagram reaching the listener shows that the saved forwarding was
                        // loaded and followed after the restart.
                        Assert.True(Until(() =>
                        {
                            game.Send(Packet(3000));
                            return listener.Available > 0;
                        }));
                        GlobalData.RemoveUDPForwarding(Sim_ID.GridL, forwarding);
                        Assert.DoesNotContain("port = " + port, File.ReadAllText(Path.Combine(ConfigFolder, "GridL.ini")));
                        // Datagrams forwarded before the removal are drained, so only packets sent
                        // after it can make the final check fail.
                        IPEndPoint from = null;
                        while (listener.Available > 0)
                        {
                            listener.Receive(ref from);
                        }
                        // Waiting until 3500 reaches the reader means packets sent after the
                        // removal were processed before the listener is checked for leftovers.
                        Assert.True(Until(() =>
                        {
                            game.Send(Packet(3500));
                            return GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 3500;
                        }));
                        Assert.Equal(0, listener.Available);
                    }
                }
                finally
                {
                    DeleteConfig();
                }
            }
        }

        /// <summary>
        /// The zip's .bin of length-prefixed packets reaches the running game's reader; at its end
        /// the replay's unpacked folder is removed.
        /// </summary>
        [Fact]
        public void ARecordedZipReplaysIntoTheRunningGamesReader()
        {
            // A new GUID in "N" form, 32 hex digits with no hyphens, keeps repeated runs from
            // sharing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "recording-" + Guid.NewGuid().ToString("N"));
            string session = Path.Combine(folder, "session");
            Directory.CreateDirectory(session);
            try
            {
                // Each of the 30 frames is a 4-byte packet length followed by the packet itself;
                // BitConverter writes the length in the machine's byte order.
                using (FileStream bin = File.Create(Path.Combine(session, "GridL.bin")))
                {
                    byte[] packet = Packet(5300);
                    for (int frame = 0; frame < 30; frame++)
                    {
                        bin.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                        bin.Write(packet, 0, packet.Length);
                    }
                }
                // The zip is written beside the session folder rather than inside it, so the
                // archive holds only GridL.bin at its root.
                string zip = Path.Combine(folder, "GridL.zip");
                ZipFile.CreateFromDirectory(session, zip);

                using (new ProgramRun())
                using (new StandInGame("gridlegends", GlobalData.GetUDPinfo(Sim_ID.GridL).UDP_Port))
                {
                    // GridL has to be the running sim before playback starts; Start is then
                    // expected to return that same Sim_ID.
                    Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.GridL));
                    Assert.Equal(Sim_ID.GridL, PlaybackUDP.Start(Sim_ID.GridL, zip));
                    // Both conditions are polled together: the replayed 5300 RPM must reach the
                    // reader, and the unpacked PLayBackFolder must be gone.
                    Assert.True(Until(() => GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 5300
                                            && !Directory.Exists(Path.Combine(folder, "PLayBackFolder"))));
                }
            }
            finally
            {
                // Removes the temporary folder with the .bin, the zip and anything the replay
                // left, even after a failed assertion.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Only the RPM varies between tests (4100, 3000, 3500, 5300), so each check can tell which
        /// packets reached the reader.
        /// </summary>
        private static byte[] Packet(float rpm)
        {
            return new CodemastersPacket { Speed = 20, Rpm = rpm, Gear = 3 }.ToBytes();
        }

        /// <summary>A target on this machine, as the game settings screen adds one.</summary>
        private static UDPForwarding Forwarding(int port)
        {
            // format carries the sim id's name, "GridL" here.
            return new UDPForwarding { IP_Str = "127.0.0.1", port = port, active = true, format = Sim_ID.GridL.ToString() };
        }

        private static void DeleteConfig()
        {
            // Directory.Delete throws on a missing folder, so the check lets cleanup run after a
            // test that never wrote it.
            if (Directory.Exists(ConfigFolder))
            {
                Directory.Delete(ConfigFolder, true);
            }
        }
    }
}
