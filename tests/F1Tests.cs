/*
 * Plays F1 games through StandInGame on the UDP port the program registers for each game, and
 * checks what reaches GameDataMediator and GlobalSimData. SendFrame sends each packet of one
 * frame, then moves the frame id and session time on, so repeated calls look like a running
 * session. Most checks poll with Until while resending frames, since detection and parsing happen
 * as the program runs. The tests cover the packet format filter, a session change, F1 24 lap data
 * and pause handling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using UnityEngine;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class F1Tests
    {
        /// <summary>
        /// The program detects the game, reads a frame of its packets and the mediator shows the
        /// player's values; packets of another format are not read, and a packet of a new session
        /// clears the tables.
        /// </summary>
        [Theory]
        [InlineData("F1_2019", Sim_ID.F1_2019, 2019, 2020)]
        [InlineData("F1_2020_dx12", Sim_ID.F1_2020, 2020, 2019)]
        [InlineData("F1_24", Sim_ID.F1_2024, 2024, 2020)]
        public void AnF1GamesValuesReachTheMediatorOtherFormatsAreIgnoredAndANewSessionClearsTheTables(string processName, Sim_ID id, int format, int otherFormat)
        {
            using (new ProgramRun())
            using (var game = new StandInGame(processName, GlobalData.GetUDPinfo(id).UDP_Port))
            {
                var packets = new F1Packets { Format = format, Speed = 250, Rpm = 11000, Gear = 6, Flag = 1 };
                // Resends a frame on each poll until the game is detected as this Sim_ID,
                // connected, and its RPM has arrived; the message prints all three so a timeout
                // shows which stage stalled.
                Assert.True(Until(() =>
                {
                    SendFrame(game, packets);
                    return GlobalData.SimRunning == id && GlobalData.ConnectionInfo == ConnectionState.Connected
                           && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 11000;
                }), $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)}");
                Assert.Equal(250, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed));
                Assert.Equal(6, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear));
                Assert.True(GameDataMediator.GetGameDataBool(GameDataIdentifier.FlagGreen));

                // Packets in the other format carry different values; after the sleep and a step
                // the RPM must still be 11000, showing they were not read.
                SendFrame(game, new F1Packets { Format = otherFormat, Speed = 90, Rpm = 5000, Gear = 2 });
                Thread.Sleep(300);
                Engine.Step();
                Assert.Equal(11000, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm));

                // A new session uid on a single car-telemetry packet must clear the tables, so the
                // RPM and speed keys read null.
                packets.SessionUid = 2;
                game.Send(packets.CarTelemetry());
                Assert.True(Until(() => GlobalSimData.GetValue_DataDictionary(KeyShort.RPM) == null));
                Assert.Null(GlobalSimData.GetValue_DataDictionary(KeyShort.SPD));
            }
        }

        /// <summary>
        /// F1 24's lap data: sectors are taken as the player passes them, a lap as it is completed,
        /// and the player is placed by best lap in qualifying.
        /// </summary>
        [Fact]
        public void F1_24sLapDataGiveThePlayersSectorTimesLapTimesAndPosition()
        {
            using (new ProgramRun())
            using (var game = new StandInGame("F1_24", GlobalData.GetUDPinfo(Sim_ID.F1_2024).UDP_Port))
            {
                // The player's 29000 second-sector time is what the first wait looks for, and its
                // 30000 first-sector time must have arrived with it.
                var player = new F1Car { Position = 2, Sector = 2, LapDistance = 4900, TotalDistance = 4900, CurrentLapTime = 88000, Sector1Time = 30000, Sector2Time = 29000 };
                var leader = new F1Car { Position = 1, Sector = 2, LapDistance = 4950, TotalDistance = 4950, CurrentLapTime = 87000, Sector1Time = 29500, Sector2Time = 28800 };
                var packets = new F1Packets { SessionType = 5, Speed = 280, Rpm = 11500, Gear = 7, Cars = new List<F1Car> { player, leader } };
                Assert.True(Until(() =>
                {
                    SendFrame(game, packets);
                    return Time(GameDataIdentifier.SectorCurrent2) == 29000;
                }));
                Assert.Equal(30000, Time(GameDataIdentifier.SectorCurrent1));

                // Moving every car to lap 2, sector 0, a short way in with 2000 ms on the clock
                // marks lap 1 as completed.
                foreach (F1Car car in packets.Cars)
                {
                    car.Lap = 2;
                    car.Sector = 0;
                    car.LapDistance = 100;
                    car.TotalDistance = 5100;
                    car.CurrentLapTime = 2000;
                }
                // The leader's 89000 lap beats the player's 90000, so placed by best lap the
                // player stays second.
                player.LastLapTime = 90000;
                leader.LastLapTime = 89000;
                Assert.True(Until(() =>
                {
                    SendFrame(game, packets);
                    return Time(GameDataIdentifier.LapTimeLast) == 90000;
                }));
                // The completed lap's sector times move to SectorLast, keeping the 30000 and 29000
                // sent before.
                Assert.Equal(30000, Time(GameDataIdentifier.SectorLast1));
                Assert.Equal(29000, Time(GameDataIdentifier.SectorLast2));
                Assert.Equal(2000, Time(GameDataIdentifier.LapTimeCurrent));
                Assert.Equal(2, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Position));
            }
        }

        /// <summary>
        /// While the game is paused its button events do not reconnect it; any other packet does.
        /// </summary>
        [Fact]
        public void WhileF1_24IsPausedButtonEventsAreDroppedAndOtherPacketsReconnect()
        {
            using (new ProgramRun())
            using (var game = new StandInGame("F1_24", GlobalData.GetUDPinfo(Sim_ID.F1_2024).UDP_Port))
            {
                var packets = new F1Packets();
                Assert.True(Until(() =>
                {
                    // The session-start event is resent until the game is detected and connected;
                    // with nothing more sent, the state must then pass to Paused.
                    game.Send(packets.Event("SSTA"));
                    return GlobalData.SimRunning == Sim_ID.F1_2024 && GlobalData.ConnectionInfo == ConnectionState.Connected;
                }));
                Assert.True(Until(() => GlobalData.ConnectionInfo == ConnectionState.Paused));

                game.Send(packets.Event("BUTN"));
                // The sleep gives the program time to handle the button event before the state is
                // checked.
                Thread.Sleep(300);
                Assert.Equal(ConnectionState.Paused, GlobalData.ConnectionInfo);

                // Any other event, here SPTP, must bring the connection back.
                game.Send(packets.Event("SPTP"));
                Assert.True(Until(() => GlobalData.ConnectionInfo == ConnectionState.Connected));
            }
        }

        /// <summary>
        /// Sends every packet of one frame, then advances FrameId by one and SessionTime by a
        /// sixtieth of a second, so repeated calls read as consecutive frames at 60 per second.
        /// </summary>
        private static void SendFrame(StandInGame game, F1Packets packets)
        {
            foreach (byte[] packet in packets.Frame())
            {
                game.Send(packet);
            }
            packets.FrameId++;
            packets.SessionTime += 1f / 60;
        }

        /// <summary>
        /// Reads a game-data time as total milliseconds, the unit of the F1Car lap and sector times
        /// compared with it.
        /// </summary>
        private static int Time(GameDataIdentifier id)
        {
            return GameDataMediator.GetGameDataTime(id).totalTimeInMS;
        }
    }
}
