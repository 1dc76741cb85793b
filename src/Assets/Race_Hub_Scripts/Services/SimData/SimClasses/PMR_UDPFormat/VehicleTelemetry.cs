using System.Collections.Generic;
using System.Numerics;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// Packet 2: one vehicle's telemetry, in SI units (m/s, kPa, litres) with temperatures in
    /// degrees Celsius.
    /// </summary>
    public class VehicleTelemetry
    {
        public int m_vehicleId;
        public List<Wheel> m_wheels;
        public Chassis m_chassis;
        public Drivetrain m_drivetrain;
        public Input m_input;
        public Setup m_setup;
        public General m_general;
        public Constant m_constant;

        /// <summary>
        /// Reads the packet from startIdx, just past its type byte: a two-byte packet version,
        /// the vehicle id, the wheels, then chassis, drivetrain, suspension (skipped), input,
        /// setup, general and constant data.
        /// </summary>
        public static VehicleTelemetry decode(ref byte[] data, int startIdx)
        {
            var reader = new PacketReader(data, startIdx);
            reader.Skip(2);
            var telemetry = new VehicleTelemetry();
            telemetry.m_vehicleId = reader.ReadInt();
            int wheelCount = reader.ReadByte();
            telemetry.m_wheels = new List<Wheel>(wheelCount);
            for (int i = 0; i < wheelCount; i++)
            {
                telemetry.m_wheels.Add(Wheel.Read(reader));
            }
            telemetry.m_chassis = Chassis.Read(reader);
            telemetry.m_drivetrain = Drivetrain.Read(reader);
            // Suspension: the average load of each wheel, then the load bias.
            reader.Skip(reader.ReadByte() * 4 + 4);
            telemetry.m_input = Input.Read(reader);
            telemetry.m_setup = Setup.Read(reader);
            telemetry.m_general = General.Read(reader);
            telemetry.m_constant = Constant.Read(reader);
            return telemetry;
        }

        public class Wheel
        {
            public float m_linearSpeed;
            public float m_pressure;
            public Vec3 m_tread;
            public float m_brake;

            internal static Wheel Read(PacketReader reader)
            {
                var wheel = new Wheel();
                // Contact material and angular velocity.
                reader.Skip(8);
                wheel.m_linearSpeed = reader.ReadFloat();
                // Slide, force and moment vectors, then contact radius.
                reader.Skip(40);
                wheel.m_pressure = reader.ReadFloat();
                // Inclination, slip ratio and slip angle.
                reader.Skip(12);
                wheel.m_tread = reader.ReadVec3();
                // Carcass, internal air, well air and rim temperatures.
                reader.Skip(16);
                wheel.m_brake = reader.ReadFloat();
                // Spring strain, damper velocity, hub and wheel torque and power.
                reader.Skip(24);
                return wheel;
            }
        }

        public class Chassis
        {
            /// <summary>World position, y up.</summary>
            public Vec3 m_posWS;
            public Quaternion m_quat;
            public float m_forwardSpeed;

            internal static Chassis Read(PacketReader reader)
            {
                var chassis = new Chassis();
                chassis.m_posWS = reader.ReadVec3();
                chassis.m_quat = reader.ReadQuat();
                // Angular velocity, velocity and acceleration, each in world and local space,
                // then the overall speed.
                reader.Skip(76);
                chassis.m_forwardSpeed = reader.ReadFloat();
                // Sideslip.
                reader.Skip(4);
                return chassis;
            }
        }

        public class Drivetrain
        {
            public float m_engineRPM;
            public float m_fuelRemaining;
            public float m_engineOilPressure;
            public float m_engineOilTemperature;
            public float m_engineCoolantTemperature;
            public float m_batteryRemaining;
            public bool m_tractionControlActive;
            public bool m_speedLimiterEnabled;
            public List<Gear> m_gears;

            internal static Drivetrain Read(PacketReader reader)
            {
                var drivetrain = new Drivetrain();
                drivetrain.m_engineRPM = reader.ReadFloat();
                // Rev ratio, torque, power, load, turbo RPM and boost.
                reader.Skip(24);
                drivetrain.m_fuelRemaining = reader.ReadFloat();
                // Fuel use rate.
                reader.Skip(4);
                drivetrain.m_engineOilPressure = reader.ReadFloat();
                drivetrain.m_engineOilTemperature = reader.ReadFloat();
                drivetrain.m_engineCoolantTemperature = reader.ReadFloat();
                // Exhaust gas temperature and motor RPM.
                reader.Skip(8);
                drivetrain.m_batteryRemaining = reader.ReadFloat();
                // Battery use rate, the twelve transmission and output values, then the
                // starter, engine running, fan and rev limiter flags.
                reader.Skip(56);
                drivetrain.m_tractionControlActive = reader.ReadBool();
                drivetrain.m_speedLimiterEnabled = reader.ReadBool();
                // Speed limiter active.
                reader.Skip(1);
                int gearCount = reader.ReadByte();
                drivetrain.m_gears = new List<Gear>(gearCount);
                for (int i = 0; i < gearCount; i++)
                {
                    drivetrain.m_gears.Add(new Gear { m_upshiftRPM = reader.ReadFloat() });
                    // Downshift RPM.
                    reader.Skip(4);
                }
                return drivetrain;
            }
        }

        public class Gear
        {
            public float m_upshiftRPM;
        }

        public class Input
        {
            public float m_steering;
            public float m_accelerator;
            public float m_brake;
            public float m_clutch;
            /// <summary>-1 reverse, 0 neutral.</summary>
            public int m_gear;

            internal static Input Read(PacketReader reader)
            {
                var input = new Input();
                input.m_steering = reader.ReadFloat();
                input.m_accelerator = reader.ReadFloat();
                input.m_brake = reader.ReadFloat();
                input.m_clutch = reader.ReadFloat();
                // Handbrake.
                reader.Skip(4);
                input.m_gear = reader.ReadInt();
                return input;
            }
        }

        public class Setup
        {
            public float m_brakeBias;
            public float m_regenLimit;
            public float m_deployLimit;
            public byte m_absLevel;
            public byte m_tcsLevel;

            internal static Setup Read(PacketReader reader)
            {
                var setup = new Setup();
                setup.m_brakeBias = reader.ReadFloat();
                // Front and rear anti-roll stiffness.
                reader.Skip(8);
                setup.m_regenLimit = reader.ReadFloat();
                setup.m_deployLimit = reader.ReadFloat();
                setup.m_absLevel = reader.ReadByte();
                setup.m_tcsLevel = reader.ReadByte();
                return setup;
            }
        }

        public class General
        {
            public bool m_absActive;

            internal static General Read(PacketReader reader)
            {
                // Centre of gravity, steering wheel angle, mass, wheel speeds and brake force.
                reader.Skip(40);
                return new General { m_absActive = reader.ReadBool() };
            }
        }

        public class Constant
        {
            public float m_engineMaxRPM;
            public float m_batteryCapacity;
            public byte m_numberOfForwardGears;
            public bool m_isHybrid;

            internal static Constant Read(PacketReader reader)
            {
                var constant = new Constant();
                // Chassis bounds, idle, torque peak and power peak RPM.
                reader.Skip(36);
                constant.m_engineMaxRPM = reader.ReadFloat();
                // Maximum torque, power and boost, fuel capacity.
                reader.Skip(16);
                constant.m_batteryCapacity = reader.ReadFloat();
                // Track widths, wheelbase and wheel count.
                reader.Skip(13);
                constant.m_numberOfForwardGears = reader.ReadByte();
                // Reverse gears.
                reader.Skip(1);
                constant.m_isHybrid = reader.ReadBool();
                return constant;
            }
        }
    }
}
