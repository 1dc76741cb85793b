using System;
using System.Net.Sockets;
using QuavaVex.Services;

namespace ServicesAndManagers
{
    /// <summary>
    /// Whether the cloud storage the program downloads from can be reached: a connection to the
    /// blob endpoint's host and port is tried, at the first question and on each new check.
    /// </summary>
    public static class InternetConnectionService
    {
        private const int ConnectTimeoutMilliseconds = 3000;
        private static bool? isConnectedToInternet;

        public static bool IsConnectedToInternet
        {
            get
            {
                if (isConnectedToInternet == null)
                {
                    CheckInternetConnectionState();
                }
                return isConnectedToInternet.Value;
            }
        }

        public static void CheckInternetConnectionState()
        {
            bool connected = false;
            try
            {
                Uri endpoint = new Uri(AzureConnectionManager.CALVELIN_BLOB_URI);
                using (TcpClient client = new TcpClient())
                {
                    connected = client.ConnectAsync(endpoint.Host, endpoint.Port).Wait(ConnectTimeoutMilliseconds) && client.Connected;
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddMessage("No connection to the cloud storage: " + e.Message);
            }
            isConnectedToInternet = connected;
        }
    }
}
