/*
 * Value type that pairs an IPEndPoint with an Active flag and a Format string.
 */
using System.Net;


namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    public struct EndPoint
    {
        public IPEndPoint IpEndPoint{ get; set; }
        public bool Active { get; set; }
        public string Format { get; set; }

    }
}
