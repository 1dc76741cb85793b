using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    /// <summary>
    /// Re-sends every packet Receive takes in to the forwarding targets of the running sim, so
    /// other programs still get the game's data.
    /// </summary>
    public static class Forward
    {
        private static readonly Dictionary<Sim_ID, List<EndPoint>> endPoints = new Dictionary<Sim_ID, List<EndPoint>>();
        private static readonly UdpClient sender = new UdpClient();

        public static void AddDataPackage(byte[] data)
        {
            UDPInfo udpInfo = GlobalData.GetUDPinfo(GlobalData.SimRunning);
            lock (endPoints)
            {
                if (udpInfo == null || !endPoints.TryGetValue(GlobalData.SimRunning, out List<EndPoint> targets))
                {
                    return;
                }
                foreach (EndPoint target in targets)
                {
                    // A loopback target on the sim's own receive port is left out, as the settings
                    // do, or every packet would come back and be sent again.
                    if (!target.Active || (IPAddress.IsLoopback(target.IpEndPoint.Address) && target.IpEndPoint.Port == udpInfo.UDP_Port))
                    {
                        continue;
                    }
                    try
                    {
                        sender.Send(data, data.Length, target.IpEndPoint);
                    }
                    catch (SocketException e)
                    {
                        ErrorInformer.AddException(e);
                    }
                }
            }
        }

        /// <summary>
        /// False when the sim already forwards to that address and port.
        /// </summary>
        internal static bool Add(Sim_ID id, EndPoint endPoint)
        {
            lock (endPoints)
            {
                if (!endPoints.TryGetValue(id, out List<EndPoint> targets))
                {
                    targets = new List<EndPoint>();
                    endPoints[id] = targets;
                }
                foreach (EndPoint target in targets)
                {
                    if (target.IpEndPoint.Equals(endPoint.IpEndPoint))
                    {
                        return false;
                    }
                }
                targets.Add(endPoint);
                return true;
            }
        }

        /// <summary>
        /// Replaces the sim's targets, as when they are read from its saved settings.
        /// </summary>
        internal static void Set(Sim_ID id, List<EndPoint> targets)
        {
            lock (endPoints)
            {
                endPoints[id] = new List<EndPoint>(targets);
            }
        }

        internal static void Remove(Sim_ID id, IPEndPoint target)
        {
            lock (endPoints)
            {
                if (endPoints.TryGetValue(id, out List<EndPoint> targets))
                {
                    targets.RemoveAll(endPoint => endPoint.IpEndPoint.Equals(target));
                }
            }
        }

        /// <summary>
        /// A copy of the sim's targets; empty when it has none.
        /// </summary>
        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID id)
        {
            List<UDPForwarding> list = new List<UDPForwarding>();
            lock (endPoints)
            {
                if (endPoints.TryGetValue(id, out List<EndPoint> targets))
                {
                    foreach (EndPoint target in targets)
                    {
                        list.Add(new UDPForwarding { IP_Str = target.IpEndPoint.Address.ToString(), port = target.IpEndPoint.Port, format = target.Format, active = target.Active });
                    }
                }
            }
            return list;
        }
    }
}
