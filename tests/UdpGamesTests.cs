using System;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using UnityEngine;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    /// <summary>
    /// KartKraft (FlatBuffers frames), Project Motor Racing (on its multicast socket) and
    /// Wreckfest 2, each played by the stand-in game.
    /// </summary>
    public class UdpGamesTests
    {
        /// <summary>
        /// The program detects the game, its class reads the game's packets and the mediator shows
        /// speed, RPM and gear; the lap being driven reaches the player's lap count.
        /// </summary>
        [Theory]
        [InlineData(Sim_ID.KartK, "KartKraft-Win64-Shipping")]
        [InlineData(Sim_ID.PMR, "ProjectMotorRacing")]
        [InlineData(Sim_ID.WF_2, "Wreckfest2")]
        public void AGameIsDetectedAndItsSpeedRpmGearAndLapReachTheProgram(Sim_ID id, string processName)
        {
            using (new ProgramRun())
            using (var game = new StandInGame(processName, GlobalData.GetUDPinfo(id).UDP_Port))
            {
                Assert.True(Until(() =>
                {
                    Send(game, Packets(id, 6500));
                    return GlobalData.SimRunning == id && GlobalData.ConnectionInfo == ConnectionState.Connected
                           && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 6500;
                }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)}");
                Assert.Equal(108, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed), 1);
                Assert.Equal(3, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear));
                Assert.Equal(4, GlobalSimData.GetDriversLapCount(GlobalSimData.GetPlayerID().Value));
            }
        }

        /// <summary>
        /// A packet the game's format cannot read (for KartKraft one that is not a frame, for the
        /// others a packet cut short) is dropped, and the same reader reads the packets after it:
        /// SimConnect never sees it end.
        /// </summary>
        [Theory]
        [InlineData(Sim_ID.KartK, "KartKraft-Win64-Shipping")]
        [InlineData(Sim_ID.PMR, "ProjectMotorRacing")]
        [InlineData(Sim_ID.WF_2, "Wreckfest2")]
        public void AMalformedPacketIsSkippedAndTheReaderGoesOn(Sim_ID id, string processName)
        {
            using (new ProgramRun())
            using (var game = new StandInGame(processName, GlobalData.GetUDPinfo(id).UDP_Port))
            {
                Assert.True(Until(() =>
                {
                    Send(game, Packets(id, 6500));
                    return GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 6500;
                }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)}");
                byte[] malformed = id == Sim_ID.KartK ? Enumerable.Repeat((byte)0xFF, 16).ToArray() : Packets(id, 7000)[0].Take(40).ToArray();
                int simChanges = 0;
                EventHandler<Sim_ID> count = (sender, sim) => simChanges++;
                GlobalData.SimRunningChangedEvent += count;
                try
                {
                    Assert.True(Until(() =>
                    {
                        game.Send(malformed);
                        Send(game, Packets(id, 7000));
                        return GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 7000;
                    }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)} {simChanges}");
                    Assert.Equal(0, simChanges);
                }
                finally
                {
                    GlobalData.SimRunningChangedEvent -= count;
                }
            }
        }

        /// <summary>One update of the game: 30 m/s, the given RPM, third gear, on lap 4.</summary>
        private static byte[][] Packets(Sim_ID id, int rpm)
        {
            switch (id)
            {
                case Sim_ID.KartK:
                    return new[] { new KartKraftFrame { Speed = 30, Rpm = rpm, Gear = 3, LapCount = 4 }.ToBytes() };
                case Sim_ID.PMR:
                    return new PmrPackets { Speed = 30, Rpm = rpm, Gear = 3, Lap = 4 }.Frame();
                default:
                    return new[] { new WreckfestPacket { Speed = 30, Rpm = rpm, Gear = 3, Lap = 4 }.ToBytes() };
            }
        }

        private static void Send(StandInGame game, byte[][] packets)
        {
            foreach (byte[] packet in packets)
            {
                game.Send(packet);
            }
        }
    }
}
