/*
 * Receives UDP packets on a background worker and hands them to the rest of the program in
 * batches. Start launches the worker, which reads the running sim's UDP settings from GlobalData
 * and opens a unicast or multicast socket. It then loops: each packet is forwarded through
 * Forward, optionally filtered, and appended under syncLock to the current write list of a
 * two-list buffer, while the connection state in GlobalData moves between Initializing, Connected,
 * Paused, Off and error states. Consumers call GetData to swap the lists and take everything
 * gathered since the last call. The worker restarts itself on completion unless stopBkgdWorker is
 * set, which Stop, the setup failures and the error timeout all do.
 */
using Assets.Race_Hub_Scripts.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12021UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12023UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;
using QuavaVex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    public static class Receive
    {
        /// <summary>
        /// Two lists used as a double buffer: the receiver appends to receiveBuffers[writeIdx], and
        /// GetData hands out that list and sends further writes to the other slot.
        /// </summary>
        private static List<byte[]>[] receiveBuffers;
        /// <summary>
        /// Only ever 0 or 1, and changed only by GetData while it holds syncLock.
        /// </summary>
        private static int writeIdx; // Used for thread safe switching between read and write buffers 

        private static BackgroundWorker bkgrdWorkerReceive;
        /// <summary>
        /// When set, RunWorkerCompleted does not restart the worker; set by Stop and by the DoWork
        /// paths that give up, cleared by Start and near the start of each run.
        /// </summary>
        private static bool stopBkgdWorker;
        /// <summary>
        /// One lock guards the buffer appends, the swap in GetData and the stop request, so a swap
        /// never interleaves with an append.
        /// </summary>
        private static readonly object syncLock = new object();

        /// <summary>
        /// Wires both worker handlers and creates the two lists once, before any member is used, so
        /// Start can run the worker straight away.
        /// </summary>
        static Receive()
        {
            bkgrdWorkerReceive = new BackgroundWorker();
            bkgrdWorkerReceive.WorkerSupportsCancellation = true;
            bkgrdWorkerReceive.DoWork += bkgrdWorkerReceive_DoWork;
            bkgrdWorkerReceive.RunWorkerCompleted += bkgrdWorkerReceive_RunWorkerCompleted;

            receiveBuffers = new List<byte[]>[2];
            receiveBuffers[0] = new List<byte[]>();
            receiveBuffers[1] = new List<byte[]>();
        }

        public static void Initialize()
        {
            ClearData();
        }

        /// <summary>
        /// Drops packets left from an earlier run; writeIdx keeps its current value.
        /// </summary>
        private static void ClearData()
        {
            receiveBuffers[0] = new List<byte[]>();
            receiveBuffers[1] = new List<byte[]>();
        }

        public static void Start()
        {
            ClearData();
            stopBkgdWorker = false;
            // RunWorkerAsync throws if the worker is still busy, so a Start during a run only
            // resets the buffers and the stop flag and leaves the running loop going.
            if (!bkgrdWorkerReceive.IsBusy)
            {
                bkgrdWorkerReceive.RunWorkerAsync();
            }
        }

        public static void Stop()
        {
            // The flag and the cancel request are set under the same lock that DoWork uses to
            // check CancellationPending, so DoWork cannot clear the flag after a stop has been
            // requested.
            lock (syncLock)
            {
                stopBkgdWorker = true;
                bkgrdWorkerReceive.CancelAsync();
            }
        }

        public static List<byte[]> GetData()
        {
            lock (syncLock)
            {
                // Returns null, not an empty list, when nothing arrived since the last call, so
                // callers must check for null.
                if (receiveBuffers[writeIdx].Count > 0)
                {
                    // Example: writeIdx is 0 and slot 0 holds 3 packets; swapIdx becomes 0,
                    // writeIdx becomes 1, the 3-packet list is returned, and slot 0 gets an empty
                    // list while new packets go to slot 1.
                    int swapIdx = writeIdx;
                    if (writeIdx == 0)
                    {
                        writeIdx = 1;
                    }
                    else
                    {
                        writeIdx = 0;
                    }

                    List<byte[]> data = receiveBuffers[swapIdx];
                    // The slot gets a fresh list, so the caller owns the returned list and the
                    // receiver never writes into it again.
                    receiveBuffers[swapIdx] = new List<byte[]>();
                    return data;
                }
                return null;
            }
        }


        public static int GetReceiveCount()
        {
            // Counts only the list being filled right now, that is, packets not yet taken by
            // GetData.
            return receiveBuffers[writeIdx].Count;
        }

        /// <summary>
        /// Lets other code put a packet into the same buffer the receiver fills, under the same
        /// lock.
        /// </summary>
        public static void AddData(byte[] data)
        {
            lock (syncLock)
            {
                receiveBuffers[writeIdx].Add(data);
            }
        }

        private static void bkgrdWorkerReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            // Settings depend on the sim GlobalData reports as running; if there are none, the run
            // ends and is not restarted because the stop flag is set.
            UDPInfo udpInfo = GlobalData.GetUDPinfo(GlobalData.SimRunning);
            if (udpInfo == null)
            {
                stopBkgdWorker = true;
                return;
            }

            // PMR skips the range check; for any other sim, a port outside Network.simPortRange
            // ends the run with PortOutOfRange and no restart.
            if (GlobalData.SimRunning != Sim_ID.PMR)
            {
                if (udpInfo.UDP_Port < Network.simPortRange.Min || udpInfo.UDP_Port > Network.simPortRange.Max)
                {
                    GlobalData.SetConnectionState(ConnectionState.PortOutOfRange);
                    stopBkgdWorker = true;
                    return;
                }
            }

            GlobalData.SetConnectionState(ConnectionState.Initializing);
            // Cleared here, unless a stop is pending, so a run that gets past setup is restarted
            // after a non-requested exit.
            lock (syncLock)
            {
                if (!bkgrdWorkerReceive.CancellationPending)
                {
                    stopBkgdWorker = false;
                }
            }
            UdpClient udpClient;
            IPEndPoint ipEndPoint;

            try
            {
                // PMR data comes from a multicast group: ReuseAddress is set before Bind so the
                // port can be shared, and the group is joined after binding. No receive timeout is
                // set, but Receive is only called once Available shows data.
                if (GlobalData.SimRunning == Sim_ID.PMR)
                {
                    udpClient = new UdpClient(AddressFamily.InterNetwork);
                    udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, udpInfo.UDP_Port));
                    IPAddress multicastIp = IPAddress.Parse("224.0.0.150");
                    udpClient.JoinMulticastGroup(multicastIp);
                    ipEndPoint = new IPEndPoint(IPAddress.Any, udpInfo.UDP_Port);
                }
                else
                {
                    // Other sims bind the port on all local addresses. The 200 ms timeout makes a
                    // waiting Receive end in a SocketException, which the loop treats as a
                    // timeout. ipEndPoint is only a starting value, because Receive overwrites it
                    // with each packet's sender.
                    udpClient = new UdpClient(udpInfo.UDP_Port);
                    udpClient.Client.ReceiveTimeout = 200;
                    ipEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), udpInfo.UDP_Port);

                }

            }
            catch (SocketException SE)
            {
                // Error code 10048 is reported as PortUnavailable and any other socket failure as
                // UnknownError; both end the run without a restart.
                if (SE.ErrorCode == 10048)
                {
                    GlobalData.SetConnectionState(ConnectionState.PortUnavailable);
                    ErrorInformer.AddMessageWithTrace("udpInfo: PortUnavailable", udpInfo.UDP_Port.ToString());
                }
                else
                {
                    GlobalData.SetConnectionState(ConnectionState.UnknownError);
                    ErrorInformer.AddMessageWithTrace("udpInfo: UnknownError | " + udpInfo.UDP_Port.ToString());
                }

                ErrorInformer.AddException(SE);
                stopBkgdWorker = true;
                return;
            }
            catch (Exception EX)
            {
                GlobalData.SetConnectionState(ConnectionState.UnknownError);
                ErrorInformer.AddMessageWithTrace("udpInfo: UnknownError | " + udpInfo.UDP_Port.ToString());
                ErrorInformer.AddException(EX);

                stopBkgdWorker = true;
                return;
            }

            // packageReceiveTime marks the last buffered packet and drives the Paused check.
            // timeOfLastPackageErrorCheck marks the last idle or timeout pass and decides when
            // repeated errors end the loop.
            DateTime packageReceiveTime = DateTime.Now;
            DateTime timeOfLastPackageErrorCheck = DateTime.Now;
            // Paused is only set after at least one packet has been buffered, so a run that has
            // never received anything stays in Initializing.
            bool hasAlreadyReceivedOnePackage = false;
            bool shouldTerminateDueToTimeOut=false;
            while (!bkgrdWorkerReceive.CancellationPending)
            {
                try
                {
                    // Receive is only called when bytes are waiting, so the loop keeps coming back
                    // to check CancellationPending.
                    if (udpClient.Available > 0)
                    {
                        byte[] receivedData;
                        receivedData = udpClient.Receive(ref ipEndPoint);

                        // Every packet is forwarded before the filter below, so packets skipped
                        // there still reach Forward.
                        Forward.AddDataPackage(receivedData);
                        // Filtering only applies while Paused. A skipped packet also skips the
                        // buffer, the packageReceiveTime update and the Connected state, so these
                        // events alone never lift the pause.
                        if (GlobalData.ConnectionInfo == ConnectionState.Paused) 
                        {
                            if (GlobalData.SimRunning == Sim_ID.F1_2025 || GlobalData.SimRunning == Sim_ID.F1_2024 || GlobalData.SimRunning == Sim_ID.F1_2023)
                            {
                                // The newer sims share the PacketHeader24 layout; a packet is only
                                // checked for the event code if it has one of the listed
                                // m_packetFormat values and is an Event.
                                PacketHeader24 Header = ByteCaster.GetStructure<PacketHeader24>(receivedData);
                                if ((Header.m_packetFormat == 2026 || Header.m_packetFormat == 2025 || Header.m_packetFormat == 2024 || Header.m_packetFormat == 2023) && Header.m_packetId == PacketType24.Event)
                                {
                                    EventData23 eventData = ByteCaster.GetStructure<EventData23>(receivedData);
                                    if (Encoding.UTF8.GetString(eventData.m_eventStringCode) == "BUTN")
                                    {
                                        // This is the "button pressed" packege, that most people has turned on in their game, 
                                        // to enable livemaps and similar that uses the button presses. 
                                        // This packege was spamming the userinterface, since the userinterface is updated far less often than the packege rate
                                        continue;
                                    }
                                    



                                }

                            } 
                            else if (GlobalData.SimRunning == Sim_ID.F1_2022 || GlobalData.SimRunning == Sim_ID.F1_2021)
                            {
                                // The older sims use the PacketHeader layout, with their own
                                // format values and the EventData struct.
                                PacketHeader Header = ByteCaster.GetStructure<PacketHeader>(receivedData);
                                if (Header.m_packetFormat == 2022 || Header.m_packetFormat == 2021)
                                {
                                    if (Header.m_packetId == PacketType.Event)
                                    {
                                        EventData eventData = ByteCaster.GetStructure<EventData>(receivedData);
                                        if (Encoding.UTF8.GetString(eventData.m_eventStringCode) == "BUTN")
                                        {
                                            // This is the "button pressed" packege, that most people has turned on in their game, 
                                            // to enable livemaps and similar that uses the button presses. 
                                            // This packege was spamming the userinterface, since the userinterface is updated far less often than the packege rate
                                            continue;
                                        }

                                    }

                                }
                            }

                        }

                        lock (syncLock)
                        {
                            receiveBuffers[writeIdx].Add(receivedData);
                        }
                        packageReceiveTime = DateTime.Now;

                        // PMR is left out as well, so for both of these sims a received packet
                        // does not change the state.
                        if (GlobalData.SimRunning != Sim_ID.WF_2 && GlobalData.SimRunning != Sim_ID.PMR)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Connected); // The WF2 will only ever play back pre-recorded data, therefore we dont show it as connected -> intended behaviour
                        }
                        if (!hasAlreadyReceivedOnePackage)
                        {
                            hasAlreadyReceivedOnePackage = true;
                        }
                    }
                    else
                    {
                        // No data waiting: the error clock is reset, because an idle pass counts
                        // as healthy.
                        Thread.Sleep(2); // for some reason we have to sleep 2 ms here, otherwise the PC will Throw an ACCESS Violatin exception (0xC0000005) in ntdll.dll at random times disconnecting the game
                        timeOfLastPackageErrorCheck = DateTime.Now;
                        // Example: with a pauseTimeOut of one second, the first idle pass more
                        // than one second after the last buffered packet sets Paused; the check
                        // against Paused keeps it from being set again on every pass.
                        if (hasAlreadyReceivedOnePackage && GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - packageReceiveTime > GlobalData.pauseTimeOut)
                        {
                            // We have received data and the pause timeout has passed since the last data was found
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                }
                catch (SocketException SE)
                {
                    if (SE.ErrorCode == 10060) // timeout
                    {
                        // Waits longer than the idle path before trying again, then runs the same
                        // Paused check.
                        Thread.Sleep(15);
                        timeOfLastPackageErrorCheck = DateTime.Now;
                        if (hasAlreadyReceivedOnePackage && GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - packageReceiveTime > GlobalData.pauseTimeOut)
                        {
                            // We have received data and the pause timeout has passed since the last data was found
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    else
                    {
                        // Other socket errors end the loop only once they have gone on longer than
                        // errorTimeOut since the last idle or timeout pass; until then the loop
                        // just retries.
                        if (DateTime.Now - timeOfLastPackageErrorCheck > GlobalData.errorTimeOut)
                        {
                            shouldTerminateDueToTimeOut = true;
                            break;
                        }
                    }
                }
                catch
                {
                    // Any other exception follows the same errorTimeOut rule.
                    if (DateTime.Now - timeOfLastPackageErrorCheck > GlobalData.errorTimeOut)
                    {
                        shouldTerminateDueToTimeOut = true;
                        break;
                    }
                }
            }

            // The socket is closed on every exit from the loop, before the final state is set.
            if (udpClient != null)
            {
                udpClient.Close();
            }

            // An exit nobody asked for is reported as UnknownError. Only the error-timeout case
            // also blocks the restart, so other such exits start again from setup.
            if (!stopBkgdWorker)
            {
                GlobalData.SetConnectionState(ConnectionState.UnknownError);
                if(shouldTerminateDueToTimeOut)
                {
                    stopBkgdWorker = true; // Just to prevent this Sub-THread from restarting and looking for data. Which makes the UDP send out false "connected" messages
                }
            }
            else
            {
                // A requested stop ends in Off, and RunWorkerCompleted does not restart the
                // worker.
                GlobalData.SetConnectionState(ConnectionState.Off);
            }
        }

        /// <summary>
        /// Runs after DoWork ends, whatever the path, and restarts the worker unless the stop flag
        /// is set; this makes a retry loop for exits nobody asked for.
        /// </summary>
        private static void bkgrdWorkerReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!stopBkgdWorker)
            {
                bkgrdWorkerReceive.RunWorkerAsync();
            }
        }


    }


}
