using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class Dirt4
    {
        /// <summary>
        /// Pack = 1 with sequential layout makes the fields match the packet byte for byte: each
        /// float is 4 bytes, so maxGear ends at byte 264 (66 floats). Adding, removing or
        /// reordering a field shifts every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct CodeMasterExtended
        {
            public float timeElapsed;//        total time elapsed (s)
            public float lapTimeCurrent;//        current lap time (s)
            public float Meter;//	Distance travelled (m)
            public float distance;//	Distance travelled (m)
            public float x;
            public float z;
            public float y;//Position X,Y, and Z
            public float speed;//	speed (m/s)
            public float xv;
            public float yv;
            public float zv;//Velocity X, Y and Z
            public float xr;
            public float yr;
            public float zr;//Right of car X, Y and Z
            public float xd;
            public float yd;
            public float zd;//	Forward-down of car (heightmap at nose in X and Z)	
            public float susp_pos_bl;//	Suspension position (Back/Left)
            public float susp_pos_br;//	Suspension position (Back/Right)
            public float susp_pos_fl;//	Suspension position (Front/Left)
            public float susp_pos_fr;//	Suspension position (Front/Right)
            public float susp_vel_bl;//	Suspension velocity (Back/Left)
            public float susp_vel_br;//	Suspension velocity (Back/Right)
            public float susp_vel_fl;//	Suspension velocity (Front/Left)
            public float susp_vel_fr;//	Suspension velocity (Front/Right)
            public float wheel_speed_bl;//	Wheel speed (Back/Left)
            public float wheel_speed_br;//	Wheel speed (Back/Right)
            public float wheel_speed_fl;//	Wheel speed (Front/Left)
            public float wheel_speed_fr;//	Wheel speed (Front/Right)
            public float throttle;//	throttle pedal 0.0 to 1.0 (percent)
            public float steer;//	steering -1.0 to 1.0
            public float brake;//	brake pedal 0.0 to 1.0 (percent)
            public float clutch;//	clutch pedal 0.0 to 1.0 (percent)
            public float gear;//	gear -1=R, N=0, 1...8
            public float gforce_lat;//	G-force sideways (positive = left, m/s²)
            public float gforce_lon;//	G-force forwards/backwards (positive = forwards, m/s²)
            public float laps;//	Laps complete
            public float rpm; //	RPM
            public float m_sli_pro_native_support;//	1 if SLI Pro native support is enabled
            public float position;//         	race position
            public float KERS;//	amount of KERS used
            public float maxKers;//	the capacity of the KERS battery
            public float drs;//	0 = off, 1 = on
            public float m_traction_control;//	0 (off) to 1 (high)
            public float m_anti_lock_brakes;//	0 (off) to 1 (high)
            public float Fuel;//	Fuel remaining (liters)
            public float maxFuel;//	Fuel capacity (liters)
            public float Pitstop;//		Pitstop flag
            public float sector;//		sector
            public float currS1;//		S1 time
            public float currS2;//		S2 time
            public float BrakeTemps_bl;//		Brake temp bl
            public float BrakeTemps_br;//		Brake temp br
            public float BrakeTemps_fl;//		Brake temp fl
            public float BrakeTemps_fr;//		Brake temp fr
            public float Pressure_FL;//		Pressure Front Left
            public float Pressure_FR;//		Pressure Front Right
            public float Pressure_RL;//		Pressure Rear Left
            public float Pressure_RR;//		Pressure Rear Right
            public float LapsCompleted; //		Laps Completed
            public float LapsTotal;//		Lap Count Total
            public float Tracksize; //		Tracksize
            public float LastLapTime; //		Last lap time
            public float maxEngineRPM; //		Max engine RPM
            public float m_idle_rpm; //		Idle RPM
            public float maxGear;//	highest gear
        };

        private CodeMasterExtended data;
        private bool refreshLCD;
        private bool isReset = false;
        private Sim_ID simID = Sim_ID.Dirt4;
        public Dirt4(List<string> ProcessNames)
        {
            refreshLCD = false;

            // Clears the shared store before the first packet so values from a previous session
            // are not shown.
            Reset_All_Data();
            bool runOnce = true;
            // Time of the last successful packet, in milliseconds; after 2000 ms with no data,
            // runOnce is set back to true.
            int timeout = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                List<byte[]> receiveBytesList = Receive.GetData();
                if (receiveBytesList == null)
                {
                    if (!runOnce)
                    {
                        if (timeout + 2000 < Environment.TickCount)
                        {
                            runOnce = true;
                        }
                    }
                    // Sleeping 1 ms when nothing was received keeps the loop from spinning a core
                    // while still reacting quickly once packets arrive.
                    Thread.Sleep(1);
                    continue;
                }

                try
                {
                    foreach (var item in receiveBytesList)
                    {
                        DoStuff(item);
                        // Runs after each packet, so the 2000 ms silence window is measured from
                        // the most recent processed packet.
                        timeout = Environment.TickCount;
                        runOnce = false;
                    }
                }
                catch
                {
                    // A failure while handling a batch drops the rest of that batch and goes on
                    // polling rather than ending the session.
                    continue;
                }
            }

            // Runs once the game has stopped, so dashboards do not keep showing the last values.
            GlobalSimData.Clear(1);
        }
        void DoStuff(byte[] receiveBytes)
        {
            // Every failure in parsing or processing is swallowed, so one malformed packet is
            // skipped without ending the receive loop.
            if (receiveBytes == null) return;

            try
            {
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();

                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                // Cleared after every packet; in the code shown it is never set to true, so
                // OnSimDataUpdated is not raised from here.
                refreshLCD = false;
            }
            catch
            {
                return;
            }
        }

        public void ProcessData()
        {
            // The store's max RPM is compared with the packet value times 10 as an int, e.g. 720.5
            // gives 7205. A different max RPM or top gear is taken as a car change and clears the
            // store.
            if (Convert.ToInt32(data.maxEngineRPM * 10d) != GlobalSimData.GetMaxRPM() ||
                Convert.ToInt32(data.maxGear) != GlobalSimData.GetMaxGear())
            {
                Reset_All_Data();
            }
            // isReset is set only by Reset_All_Data, so the limits are written once after each
            // clear, not on every packet.
            if (isReset)
            {
                GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                this.isReset = false;
            }

            // A gear value of 10 is stored as -1, the same value the struct comment gives for
            // reverse.
            if (data.gear == 10)
            {
                GlobalSimData.UpdateGear(-1);
            }
            else
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear));
            }

            // RPM is multiplied by 10 like the max RPM, so both stay on one scale, e.g. 650.0
            // becomes 6500.
            GlobalSimData.UpdateRPM(data.rpm * 10d, true);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);
            //Breaks

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            // Passes the road speed together with all four wheel speeds so lockups are judged per
            // wheel against the car's speed.
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

        }
        void Reset_All_Data()
        {
            // The guard keeps repeated calls from clearing the store again until ProcessData has
            // written new limits and set isReset back to false.
            if (isReset) return;
            GlobalSimData.Clear(1);
            isReset = true;
        }
    }
}
