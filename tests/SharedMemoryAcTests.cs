using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using QuavaVex.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using UnityEngine;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    public class SharedMemoryAcTests
    {
        /// <summary>
        /// The program detects the game by its process, its class reads the game's maps and the
        /// mediator shows the values the class publishes (ACEVO_EarlyAccess and ACR_EarlyAccess
        /// process the physics map only: no laps, fuel only from ACEVO_EarlyAccess);
        /// when the process ends the class's reader returns and the state goes back.
        /// </summary>
        [Theory]
        [InlineData("acs", typeof(AC), "ACPhysics_New", "acpmf", Sim_ID.AC, true, true)]
        [InlineData("AC2-Win64-Shipping", typeof(ACC), "ACC_Physics_New", "acpmf", Sim_ID.ACC, true, true)]
        [InlineData("AssettoCorsaEVO", typeof(ACEVO), "ACPhysics_New", "acpmf", Sim_ID.ACEVO, true, true)]
        [InlineData("AssettoCorsaEVO_EarlyAccess", typeof(ACEVO_EarlyAccess), "ACPhysics_New", "acevo_pmf", Sim_ID.ACEVO, true, false)]
        [InlineData("AssettoCorsaRally", typeof(ACR_EarlyAccess), "ACPhysics_New", "acpmf", Sim_ID.ACR, false, false)]
        public void AGameIsDetectedAndTheValuesOfItsMapsReachTheMediator(string processName, Type game, string physics, string maps, Sim_ID id, bool fuel, bool laps)
        {
            using (new ProgramRun())
            using (var running = new SharedMemoryGame(processName))
            {
                Write(running, game, physics, maps, 2, "ks_car");
                Assert.True(Until(() => GlobalData.SimRunning == id && GlobalData.ConnectionInfo == ConnectionState.Connected
                                        && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 6500),
                    $"{GlobalData.SimRunning} {GlobalData.ConnectionInfo} {GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm)}");
                Assert.Equal(108, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Speed), 1);
                Assert.Equal(3, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear));
                if (fuel)
                {
                    Assert.Equal(42.5f, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Fuel));
                }
                if (laps)
                {
                    // Two laps completed: the car is on its third.
                    Assert.Equal(3, GameDataMediator.GetGameDataFloat(GameDataIdentifier.Laps));
                }

                running.Exit();
                Assert.True(Until(() => GlobalData.SimRunning == Sim_ID.None && GlobalData.ConnectionInfo == ConnectionState.Off));
                // ACC shows pressures in PSI; the tests after this expect the program's default.
                GlobalSimData.ChangePressureUnit(Unit_Pressure.Bar);
            }
        }

        /// <summary>
        /// AC subscribes to the game's remote telemetry on 127.0.0.1:9996 once connected, and the
        /// car updates it is sent light the ABS and TC activity.
        /// </summary>
        [Fact]
        public void AcsAbsAndTcActivityArrivesOverItsUdpSideChannel()
        {
            var response = new ACUdpHandshakerResponse { Identifier = 7, CarNameBytes = new byte[64], DriverNameBytes = new byte[64] };
            byte[] update = StructUtil.Serialize(new ACUdpCarInfo { Identifier = 'a', IsAbsInAction = true, IsTcInAction = true });
            using (var telemetry = new RemoteTelemetryServer(9996, StructUtil.Serialize(response)))
            using (new ProgramRun())
            using (var running = new SharedMemoryGame("acs"))
            {
                Write(running, typeof(AC), "ACPhysics_New", "acpmf", 2, "ks_car");
                Assert.True(Until(() => GlobalData.ConnectionInfo == ConnectionState.Connected));
                Assert.False(GameDataMediator.GetGameDataBool(GameDataIdentifier.AbsActive));

                Assert.True(Until(() => telemetry.Send(update) && GameDataMediator.GetGameDataBool(GameDataIdentifier.AbsActive)
                                        && GameDataMediator.GetGameDataBool(GameDataIdentifier.TractionControlActive)));
            }
        }

        /// <summary>
        /// AC reads the car's data from the unpacked data folder in the game's install folder: the
        /// names, the tank, the gear count, the TC levels by slip ratio and the tyres' optimal
        /// temperatures. A car whose data is only packed has none: its model and raw values show,
        /// and the fuel bar follows the tank the game gives.
        /// </summary>
        [Fact]
        public void AcShowsTheCarDataOfTheGamesInstallFolder()
        {
            using (new ProgramRun())
            using (var running = new SharedMemoryGame("acs"))
            {
                string data = Directory.CreateDirectory(Path.Combine(running.Folder, "content", "cars", "ks_car", "data")).FullName;
                File.WriteAllText(Path.Combine(data, "car.ini"), "[INFO]\nSCREEN_NAME=Stand-in GT\nSHORT_NAME=GT ; shown\n[FUEL]\nMAX_FUEL=85\n");
                File.WriteAllText(Path.Combine(data, "drivetrain.ini"), "[GEARS]\nCOUNT=7\n");
                File.WriteAllText(Path.Combine(data, "electronics.ini"), "[TRACTION_CONTROL]\nPRESENT=1\nCURVE=tc.lut\n[ABS]\nPRESENT=0\n");
                File.WriteAllText(Path.Combine(data, "tc.lut"), "1|0.08\n2|0.12\n3|0.16\n");
                File.WriteAllText(Path.Combine(data, "tyres.ini"), "[FRONT]\nSHORT_NAME=M\n[THERMAL_FRONT]\nPERFORMANCE_CURVE=grip.lut\n");
                File.WriteAllText(Path.Combine(data, "grip.lut"), "0|0.8\n60|1.0\n100|1.0\n200|0.7\n");
                Directory.CreateDirectory(Path.Combine(running.Folder, "content", "cars", "ks_packed"));
                File.WriteAllText(Path.Combine(running.Folder, "content", "cars", "ks_packed", "data.acd"), "packed");

                Write(running, typeof(AC), "ACPhysics_New", "acpmf", 2, "ks_car");
                Assert.True(Until(() => GlobalData.ConnectionInfo == ConnectionState.Connected
                                        && GlobalSimData.GetValue_DataDictionary(KeyShort.FLNormalizedTyretemp) != null));
                Assert.Equal("GT", GlobalSimData.GetValue_DataDictionary(KeyShort.Car));
                Assert.Equal(7, GlobalSimData.GetMaxGear());
                Assert.Equal(2, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.TC)).val);
                Assert.Equal(0.5, (double)GlobalSimData.GetValue_DataDictionary(KeyShort.Fuel_Bar), 3);
                // 70 °C lies halfway from the optimal window's low end, 60, to the optimum, 80: -1 + 0.5.
                Assert.Equal(-0.5, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.FLNormalizedTyretemp)).val, 3);

                Write(running, typeof(AC), "ACPhysics_New", "acpmf", 4, "ks_packed");
                Assert.True(Until(() => "ks_packed".Equals(GlobalSimData.GetValue_DataDictionary(KeyShort.Car))
                                        && GlobalSimData.GetValue_DataDictionary(KeyShort.TC) is CustomDouble tc && Math.Abs(tc.val - 12) < 0.001));
                Assert.Equal(0.85, (double)GlobalSimData.GetValue_DataDictionary(KeyShort.Fuel_Bar), 3);
            }
        }

        /// <summary>
        /// ACR shows the top gear it has learned for the car (kept in the car data folder) once the
        /// car is in, and a session restart with the same car (the packet id starts lower) keeps it:
        /// a lower gear reached after the restart neither shows as the top gear nor replaces it.
        /// </summary>
        [Fact]
        public void AcrShowsTheLearnedTopGearOfTheCarAndKeepsItOverARestart()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvelin SimSports", "RaceHub", "CarData", "ACR_EarlyAccess");
            string ini = Path.Combine(Directory.CreateDirectory(folder).FullName, "MaxGear.ini");
            File.WriteAllText(ini, "[MaxGear]\nks_rally=6\n");
            using (new ProgramRun())
            using (var running = new SharedMemoryGame("AssettoCorsaRally"))
            {
                Write(running, typeof(ACR_EarlyAccess), "ACPhysics_New", "acpmf", 2, "ks_rally");
                Assert.True(Until(() => GlobalData.ConnectionInfo == ConnectionState.Connected && GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear) == 3));
                Assert.Equal(6, GlobalSimData.GetMaxGear());

                Write(running, typeof(ACR_EarlyAccess), "ACPhysics_New", "acpmf", 1, "ks_rally", 6);
                Assert.True(Until(() => GameDataMediator.GetGameDataFloat(GameDataIdentifier.Gear) == 5));
                Assert.Equal(6, GlobalSimData.GetMaxGear());
                Assert.Contains("ks_rally=6", File.ReadAllText(ini).Replace(" ", ""));
            }
        }

        /// <summary>
        /// Writes the game's three maps in the layout its class reads: the physics map is the
        /// class's own physics struct, the graphics and static maps hold the fields at their offsets
        /// in the game's page files. The car runs live in a practice session after two laps, at
        /// 108 km/h and 6500 RPM in third gear (raw 4, unless another is given) with 42.5 l of fuel
        /// in a 50 l tank, TC at slip ratio 0.12 and tyres at 70 °C on compound M. The static map
        /// comes first, so a new car is in it before the live packets that follow it.
        /// </summary>
        private static void Write(SharedMemoryGame running, Type game, string physicsStruct, string maps, int packetId, string carModel, int gear = 4)
        {
            byte[] statics = new byte[820];
            Encoding.Unicode.GetBytes(carModel).CopyTo(statics, 68);
            Encoding.Unicode.GetBytes("monza").CopyTo(statics, 134);
            Put(statics, 400, 3);       // sectorCount
            Put(statics, 412, 8000);    // maxRpm
            BitConverter.GetBytes(50f).CopyTo(statics, 416); // maxFuel, l
            running.Write($"Local\\{maps}_static", statics);

            Type type = game.GetNestedType(physicsStruct, BindingFlags.NonPublic);
            object physics = Activator.CreateInstance(type);
            Set(physics, "packetId", packetId);
            Set(physics, "fuel", 42.5f);
            Set(physics, "gear", gear);
            Set(physics, "rpms", 6500);
            Set(physics, "speedKmh", 108f);
            if (game == typeof(AC))
            {
                Set(physics, "tc", 0.12f);
                foreach (string temperature in new[] { "tyreCoreTemperature_x4", "TireTemp_Left", "TireTemp_Center", "TireTemp_Right" })
                {
                    Set(physics, temperature, "FrontLeft", 70f);
                }
            }
            byte[] bytes = new byte[Marshal.SizeOf(type)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(physics, handle.AddrOfPinnedObject(), false);
            handle.Free();
            running.Write($"Local\\{maps}_physics", bytes);

            byte[] graphics = new byte[1588];
            Put(graphics, 0, packetId);
            Put(graphics, 4, 2);        // status: live
            Put(graphics, 8, 0);        // session: practice
            Put(graphics, 132, 2);      // completedLaps
            Put(graphics, 140, 30000);  // iCurrentTime, ms
            Encoding.Unicode.GetBytes("M").CopyTo(graphics, 176);
            running.Write($"Local\\{maps}_graphics", graphics);
        }

        private static void Set(object structure, string field, object value)
        {
            structure.GetType().GetField(field).SetValue(structure, value);
        }

        private static void Set(object structure, string field, string inner, object value)
        {
            object part = structure.GetType().GetField(field).GetValue(structure);
            Set(part, inner, value);
            Set(structure, field, part);
        }

        private static void Put(byte[] bytes, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, offset);
        }
    }
}
