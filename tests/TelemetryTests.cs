/*
 * Telemetry tests that run the program next to a StandInGame, which appears as a process under a
 * game's name and sends packets built by CodemastersPacket to that game's UDP port. Packets are
 * re-sent inside each Until condition, so an early or lost packet does not fail a test. The checks
 * read what the program made of the packets through GlobalData, GameDataMediator and
 * GlobalSimData. Other tests cover UDP forwarding, both to a loopback listener and through
 * AddUDPForwarding's refusals, and the dev playground's game-data page with its test sim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Humanizer;
using StandInGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class TelemetryTests
    {
        /// <summary>
        /// The program detects the game by its process, listens on the game's port, its class
        /// reads the packets and the mediator shows them; when the game's process ends, SimConnect
        /// waits for the class's reader thread to return before it sets SimRunning back to None.
        /// </summary>
        [Theory]
        [InlineData("dirt4", Sim_ID.Dirt4)]
        [InlineData("grid2", Sim_ID.Grid2)]
        [InlineData("GridAutosport", Sim_ID.GridA)]
        [InlineData("Grid_dx12", Sim_ID.GRID19)]
        [InlineData("gridlegends", Sim_ID.GridL)]
        public void AGameIsDetectedAndItsSpeedRpmAndGearReachTheMediator(string processName, Sim_ID id)
        {
            using (new ProgramRun())
            using (var game = new StandInGame(processName, GlobalData.GetUDPinfo(id).UDP_Port))
            {
                // Speed 30 reads back as 108 below, a factor of 3.6.
                var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3 };
                Assert.True(Until(() =>
                {
                    // Sent on every poll, because detection and listening take some time after the
                    // game appears.
                    game.Send(packet.ToBytes());
                    return GlobalData.SimRunning == id && GlobalData.ConnectionInfo == ConnectionState.Connected
                           && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 6500;
                }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)}");
                Assert.Equal(108, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed), 1);
                Assert.Equal(3, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear));

                // Ending the process must bring SimRunning and the connection state back to None
                // and Off.
                game.Exit();
                Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.None && GlobalData.ConnectionInfo == ConnectionState.Off));
            }
        }

        /// <summary>
        /// A circuit whose packets give no lap total (GRID 2019 names it by its length): after the
        /// first completed lap the lap clock goes on counting.
        /// </summary>
        [Theory]
        [InlineData("Grid_dx12", Sim_ID.GRID19)]
        [InlineData("gridlegends", Sim_ID.GridL)]
        public void WithoutALapTotalTheLapClockRunsOnAfterTheFirstLap(string processName, Sim_ID id)
        {
            using (new ProgramRun())
            using (var game = new StandInGame(processName, GlobalData.GetUDPinfo(id).UDP_Port))
            {
                // LapsTotal 0 gives no lap total; LapTime 5 reads back as 5000 ms.
                var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3, LapsTotal = 0, LapTime = 5 };
                Assert.True(Until(() =>
                {
                    game.Send(packet.ToBytes());
                    return GameDataMediator.GetGameDataFloat(GameDataIdentifier.LapTimeCurrent) == 5000;
                }), $"{GlobalData.SimRunning} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.LapTimeCurrent)}");
                if (id == Sim_ID.GRID19)
                {
                    // Only GRID 2019 is checked for a track name.
                    Assert.Equal("3000", GlobalSimData.GetValue_DataDictionary(KeyShort.Track));
                }

                packet.LapTime = 2;
                byte[] nextLap = packet.ToBytes();
                // The float at index 59 (bytes 236 to 239) is set to 1.
                BitConverter.GetBytes(1f).CopyTo(nextLap, 59 * sizeof(float)); // laps completed
                Assert.True(Until(() =>
                {
                    game.Send(nextLap);
                    // 2000 shows that the clock took the new lap's time instead of stopping after
                    // the first lap.
                    return GameDataMediator.GetGameDataFloat(GameDataIdentifier.LapTimeCurrent) == 2000;
                }), $"{GameDataMediator.GetGameDataFloat(GameDataIdentifier.LapTimeCurrent)}");
            }
        }

        [Fact]
        public void APacketOfTheRunningGameIsForwarded()
        {
            // Port 0 lets the system pick a free port, which is read back below; the listener is
            // declared first, so it is disposed after the run.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (new ProgramRun())
            using (var game = new StandInGame("dirt4", GlobalData.GetUDPinfo(Sim_ID.Dirt4).UDP_Port))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                var forwarding = new UDPForwarding { IP_Str = "127.0.0.1", port = port, active = true };
                // Forwarding is added for Dirt 4, the game that is running.
                Assert.Equal(PortResult.Success, GlobalData.AddUDPForwarding(Sim_ID.Dirt4, forwarding).result);

                byte[] packet = new CodemastersPacket { Speed = 12, Rpm = 4000, Gear = 2 }.ToBytes();
                Assert.True(Until(() =>
                {
                    game.Send(packet);
                    // Available counts bytes waiting on the socket, so any forwarded datagram ends
                    // the wait.
                    return listener.Available > 0;
                }));
                IPEndPoint from = null;
                // The forwarded datagram must equal the sent packet byte for byte.
                Assert.Equal(packet, listener.Receive(ref from));
            }
        }

        [Fact]
        public void AForwardingIsRefusedForASimWithoutUdpABadAddressAPortOutOfRangeOrATargetTwice()
        {
            using (new ProgramRun())
            {
                // AC is refused as a sim that does not use UDP.
                Assert.Equal(PortResult.NotUsingUDP, Add(Sim_ID.AC, "127.0.0.1", 30001));
                Assert.Equal(PortResult.UnknownError, Add(Sim_ID.Grid2, "not an address", 30001));
                // 70000 is above 65535, the highest UDP port.
                Assert.Equal(PortResult.OutOfRange, Add(Sim_ID.Grid2, "127.0.0.1", 70000));
                Assert.Equal(PortResult.Success, Add(Sim_ID.Grid2, "127.0.0.1", 30002));
                // The same target is refused the second time, so this line depends on the success
                // just above it.
                Assert.Equal(PortResult.AlreadySet, Add(Sim_ID.Grid2, "127.0.0.1", 30002));
            }
        }

        /// <summary>
        /// The dev playground's game-data page lists every value the mediator has a handler for
        /// and the event values; its RPM row follows a running game, and with no game its toggle
        /// runs the test sim, whose values change frame by frame, and stops it.
        /// </summary>
        [Fact]
        public void TheGameDataPageListsEveryValueFollowsTheGameAndItsToggleRunsTheTestSim()
        {
            using (new ProgramRun())
            {
                try
                {
                    using (var game = new StandInGame("dirt4", GlobalData.GetUDPinfo(Sim_ID.Dirt4).UDP_Port))
                    {
                        var packet = new CodemastersPacket { Speed = 30, Rpm = 6500, Gear = 3 };
                        Assert.True(Until(() =>
                        {
                            game.Send(packet.ToBytes());
                            return GlobalData.SimRunning == Sim_ID.Dirt4;
                        }));
                        // Single requires exactly one button of that name, inactive ones included;
                        // two frames are then stepped so the page can appear.
                        UnityEngine.Object.FindObjectsOfType<Transform>(true).Single(t => t.name == "ButtonDevPlaygroundGameDataTest").GetComponent<Button>().onClick.Invoke();
                        Engine.Step(2);
                        var page = UnityEngine.Object.FindObjectOfType<GameDataWrapperTest>();
                        // Rows are the grid's direct children, with the first text of each as the
                        // label and the second as the value; when a label repeats, the last row
                        // wins.
                        Dictionary<string, TMP_Text> rows = page.GridLayout.GetComponentsInChildren<Transform>().Where(t => t.parent == page.GridLayout.transform)
                            .Select(t => t.GetComponentsInChildren<TMP_Text>()).GroupBy(texts => texts[0].text).ToDictionary(g => g.Key, g => g.Last()[1]);
                        foreach (GameDataIdentifier id in Enum.GetValues(typeof(GameDataIdentifier)))
                        {
                            // Each identifier except None must have a row labelled with its
                            // humanized name and a colon.
                            Assert.True(id == GameDataIdentifier.None || rows.ContainsKey(id.Humanize() + ":"), id.ToString());
                        }
                        Assert.Equal("TEST", rows["Flag green:"].text);
                        Assert.True(Until(() =>
                        {
                            game.Send(packet.ToBytes());
                            return rows["Rpm:"].text == "6500";
                        }));
                        game.Exit();
                        Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.None));

                        // With no game running, the toggle starts the test sim.
                        page.toggle.button.onClick.Invoke();
                        Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.Test && GlobalData.ConnectionInfo == ConnectionState.Connected
                                                && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) > 0));
                        var rpms = new HashSet<string>();
                        // Five frames 40 ms apart must give five different RPM texts, so the value
                        // changes on every frame.
                        for (int frame = 0; frame < 5; frame++)
                        {
                            Thread.Sleep(40);
                            Engine.Step();
                            rpms.Add(rows["Rpm:"].text);
                        }
                        Assert.Equal(5, rpms.Count);
                        // A second click stops the test sim.
                        page.toggle.button.onClick.Invoke();
                    }
                }
                finally
                {
                    // Cleared in finally so that data generation stops even when an assert failed.
                    GlobalData.GenerateData = false;
                }
                Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.None && GlobalData.ConnectionInfo == ConnectionState.Off));
            }
        }

        /// <summary>
        /// Returns only the result of AddUDPForwarding for one active forwarding.
        /// </summary>
        private static PortResult Add(Sim_ID id, string ip, int port)
        {
            return GlobalData.AddUDPForwarding(id, new UDPForwarding { IP_Str = ip, port = port, active = true }).result;
        }
    }
}
