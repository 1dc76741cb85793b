/*
 * Reads packets for the sim tagged Sim_ID.Grid2 and copies driver inputs, gear, RPM, speed, brake
 * temperatures and wheel speeds into the shared GlobalSimData store. All the work runs inside the
 * constructor. It loops while SimConnect reports the sim running, pulls batches of byte arrays
 * from Receive and hands each one to DoStuff. DoStuff maps the bytes onto CodeMasterExtended and
 * calls ProcessData. A change in reported max RPM or max gear clears the store through
 * Reset_All_Data, and the isReset flag makes the next ProcessData republish both limits. The store
 * is cleared again when the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class Grid2
    {
        /// <summary>
        /// The constructor does not return until SimRunning reports false for the given process
        /// names and simID, so the calling thread stays blocked for as long as the sim runs.
        /// </summary>
        public Grid2(List<string> ProcessNames)
        {
            refreshLCD = false;
            // This runs before any packet arrives, while isReset still holds its default false, so
            // the store is cleared and isReset is set, and the first packet then publishes the
            // limits.
            Reset_All_Data();
            var statusZero = true;
            var time = Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                var dataList = Receive.GetData();

                if (dataList == null)
                {
                    // Once packets have been handled, statusZero returns to true after more than
                    // 2000 ticks pass without data, because time is refreshed for every handled
                    // packet below.
                    if (statusZero == false && (time + 2000) < Environment.TickCount)
                    {
                        statusZero = true;
                    }

                    // The 1 ms sleep keeps the empty-poll path from spinning continuously.
                    Thread.Sleep(1);
                }
                else
                {
                    try
                    {
                        foreach (var receiveBytes in dataList)
                        {
                            DoStuff(receiveBytes);
                            time = Environment.TickCount;
                            statusZero = false;
                        }
                    }
                    catch
                    {
                        //Handle Exception
                    }
                }
            }

            // Clears the shared store after the sim stops, so its values do not outlive the
            // session.
            GlobalSimData.Clear();
        }
        /// <summary>
        /// Null entries in a batch are skipped, and any exception from mapping or processing is
        /// caught, so a bad packet is dropped and the loop continues. OnSimDataUpdated is raised
        /// only while refreshLCD is set, and the flag is cleared after every packet.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }

            try
            {
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }

                refreshLCD = false;
            }
            catch
            {
                //Handle Exception
            }
        }

        public void ProcessData()
        {
            // The packet's maxEngineRPM is scaled by 10 and rounded by Convert.ToInt32 (750.0
            // becomes 7500) before being compared with GetMaxRPM. That difference, or a different
            // maxGear, clears the store, but Reset_All_Data does nothing while isReset is still
            // true.
            if (Convert.ToInt32(data.maxEngineRPM * 10d) != GlobalSimData.GetMaxRPM() || Convert.ToInt32(data.maxGear) != GlobalSimData.GetMaxGear())
            {
                Reset_All_Data();
            }

            // The limits are written only after a reset, and clearing isReset lets the next change
            // reset again.
            if (isReset)
            {
                GlobalSimData.SetMaxGear(Convert.ToInt32(data.maxGear));
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                isReset = false;
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

            // A raw gear value of 10 is passed on as -1, and every other value is rounded to an
            // int.
            if (data.gear == 10)
            {
                GlobalSimData.UpdateGear(-1);
            }
            else
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear));
            }

            // RPM uses the same factor of 10 as SetMaxRPM, so current and max RPM share one scale.
            GlobalSimData.UpdateRPM(data.rpm * 10d, true);

            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            // Wheel speeds are passed as fl, fr, bl, br, while the struct declares them in the
            // order bl, br, fl, fr.
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);
        }

        /// <summary>
        /// The isReset guard limits clearing to once between republications, because ProcessData
        /// must write the limits and clear the flag before another clear can happen.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
            {
                return;
            }

            GlobalSimData.Clear();
            isReset = true;
        }

        private CodeMasterExtended data;
        private bool refreshLCD;
        private bool isReset;
        private Sim_ID simID = Sim_ID.Grid2;

        #region structs

        /// <summary>
        /// Every field is a 4-byte float taken in declared order from the received bytes, so
        /// inserting, removing or reordering a field shifts every later value. ProcessData reads
        /// only a subset of these fields.
        /// </summary>
        private struct CodeMasterExtended
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            public float Meter;
            public float distance;

            //physics
            //position
            public float x;
            /// <summary>
            /// z is declared between x and y, and that order must be kept for the later fields to
            /// line up.
            /// </summary>
            public float z;
            public float y;

            //velocity
            public float speed;
            public float xv;
            public float yv;
            public float zv;

            //rotation
            public float xr;
            public float yr;
            public float zr;

            //angular velocity
            public float xd;
            public float yd;
            public float zd;

            //suspension
            public float susp_pos_bl;
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;

            //input
            public float throttle;
            public float steer;

            //brake
            public float brake;

            //clutch
            public float clutch;

            //gears
            public float gear;

            //gforce
            public float gforce_lat;
            public float gforce_lon;

            //gameplay
            public float laps;

            //engine
            public float rpm;

            //extras
            public float m_sli_pro_native_support;
            public float position;
            public float KERS;
            public float maxKers;
            public float drs;
            public float m_traction_control;
            public float m_anti_lock_brakes;
            public float Fuel;
            public float maxFuel;
            public float Pitstop;
            public float sector;
            public float currS1;
            public float currS2;

            //temp
            public float BrakeTemps_bl;
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;

            //tyres
            public float Pressure_FL;
            public float Pressure_FR;
            public float Pressure_RL;
            public float Pressure_RR;

            //race state
            public float LapsCompleted;
            public float LapsTotal;
            public float Tracksize;
            public float LastLapTime;

            //car stats
            public float maxEngineRPM;
            public float m_idle_rpm;
            public float maxGear;
        };

        #endregion
    }
}
