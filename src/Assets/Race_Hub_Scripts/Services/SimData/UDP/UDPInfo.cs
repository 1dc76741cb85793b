/*
 * Plain data holders: UDPInfo carries a sim's standard and chosen UDP ports along with its receive
 * and forward format names, and UDPForwarding holds one target's address string, port, format,
 * active flag and PortResult.
 */
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    public class UDPInfo
    {
        public int Standard_UDP_Port;
        public int UDP_Port;
        public string receiveDataFormat;
        public List<string> forwardDataFormat=new List<string>();
    }
    public class UDPForwarding
    {
        public string IP_Str;
        public int port;
        public string format;                  
        public bool active;
        public PortResult result;

    }


}
