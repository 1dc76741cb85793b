using System;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SharedMemoryTests
    {
        /// <summary>
        /// The program detects the game by its process, its class reads the game's map and the
        /// mediator shows the car's values; a lap the game completes is counted with its time; when
        /// the process ends the class's reader returns and the state goes back to None and Off.
        /// </summary>
        [Theory]
        [InlineData("pCARS2AVX", Sim_ID.pCARS_2)]
        [InlineData("RRRE64", Sim_ID.R3E)]
        [InlineData("iRacingSim64DX11", Sim_ID.iRace)]
        public void AGameIsDetectedAndItsCarAndLapsReachTheMediator(string processName, Sim_ID id)
        {
            SharedMemoryFrame frame = id == Sim_ID.pCARS_2 ? new PCars2Frame() : id == Sim_ID.R3E ? new R3EFrame() : (SharedMemoryFrame)new IRacingFrame();
            frame.Speed = 30;
            frame.Rpm = 6500;
            frame.Gear = 3;
            frame.Fuel = 40;
            frame.LapsCompleted = 1;
            using (new ProgramRun())
            using (var game = new SharedMemoryGame(processName))
            {
                Assert.True(Play(game, frame, () => GlobalData.SimRunning == id && GlobalData.ConnectionInfo == ConnectionState.Connected
                                                    && Value(GameDataIdentifier.Rpm) == 6500 && Math.Abs(Value(GameDataIdentifier.Fuel) - 40) < 0.01),
                    $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {Value(GameDataIdentifier.Rpm)} {Value(GameDataIdentifier.Fuel)}");
                Assert.Equal(108, Value(GameDataIdentifier.Speed), 1);
                Assert.Equal(3, Value(GameDataIdentifier.Gear));
                Assert.Equal(2, Value(GameDataIdentifier.Laps));

                frame.LapsCompleted = 2;
                frame.LastLapTime = 95.5f;
                Assert.True(Play(game, frame, () => Value(GameDataIdentifier.Laps) == 3
                                                    && ((CustomTimes?)GlobalSimData.GetValue_Player_InfoDict(KeyShort.LastLpt))?.totalTimeInMS == 95500));

                game.Exit();
                Assert.True(Play(game, frame, () => GlobalData.SimRunning == Sim_ID.None && GlobalData.ConnectionInfo == ConnectionState.Off));
            }
        }

        /// <summary>
        /// One class reads Project CARS 2 and Automobilista 2; only for Automobilista 2 does the
        /// car's speed limiter light the pit limiter.
        /// </summary>
        [Theory]
        [InlineData("AMS2AVX", Sim_ID.AMS_2, true)]
        [InlineData("pCARS2AVX", Sim_ID.pCARS_2, false)]
        public void OnlyAutomobilista2ShowsTheSpeedLimiterAsThePitLimiter(string processName, Sim_ID id, bool pitLimiter)
        {
            var frame = new PCars2Frame { Rpm = 5000, SpeedLimiter = true };
            using (new ProgramRun())
            using (var game = new SharedMemoryGame(processName))
            {
                Assert.True(Play(game, frame, () => GlobalData.SimRunning == id && Value(GameDataIdentifier.Rpm) == 5000),
                    $"{GlobalData.SimRunning} {Value(GameDataIdentifier.Rpm)}");
                Assert.Equal(pitLimiter, GameDataMediator.GetGameDataBool(GameDataIdentifier.PitLimiter));
            }
        }

        /// <summary>
        /// RaceRoom registers each driver with the name the game gives.
        /// </summary>
        [Fact]
        public void RaceRoomShowsTheDriversName()
        {
            var frame = new R3EFrame { Rpm = 5000 };
            using (new ProgramRun())
            using (var game = new SharedMemoryGame("RRRE64"))
            {
                Assert.True(Play(game, frame, () => "Stand-in Driver".Equals(GlobalSimData.GetValue_Player_InfoDict(KeyShort.Name))),
                    $"{GlobalData.SimRunning} {GlobalSimData.GetValue_Player_InfoDict(KeyShort.Name)}");
            }
        }

        private static float Value(GameDataIdentifier id)
        {
            return GameDataMediator.GetGameDataFloat(id);
        }

        /// <summary>
        /// Writes the game's next frame and steps a frame, about 50 times a second, until the
        /// condition holds or 5 seconds passed.
        /// </summary>
        private static bool Play(SharedMemoryGame game, SharedMemoryFrame frame, Func<bool> condition)
        {
            return Engine.StepUntil(() =>
            {
                game.Write(frame.MapName, frame.ToBytes());
                Thread.Sleep(20);
                return condition();
            }, 250);
        }
    }
}
