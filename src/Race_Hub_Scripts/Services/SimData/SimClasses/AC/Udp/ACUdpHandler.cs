/*
 * Talks UDP to a local endpoint on port 9996 to get real-time car info. TrySetup connects, sends a
 * handshake, blocks for the response and then subscribes with the identifier it returned.
 * StartListening runs a receive loop that decodes each datagram into one reused car-info struct
 * and writes the ABS and TC flags into the shared LED dictionary. StopListening cancels the loop,
 * sends a dismiss when connected and a listener thread is alive, disposes the client and waits up
 * to one second for the thread. StartListening relies on TrySetup having created the client first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using QuavaVex.Services;

namespace Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp
{
    public class ACUdpHandler
    {
        /// <summary>
        /// Created and connected in TrySetup and disposed in StopListening.
        /// </summary>
        private UdpClient _udpClient;
        /// <summary>
        /// Replaced on every setup attempt; StopListening cancels it to end the receive loop.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Passed by ref to Receive, which overwrites it with the address of the sender.
        /// </summary>
        private IPEndPoint _remoteEp;
        /// <summary>
        /// Taken from _cts when the loop starts and checked before each receive.
        /// </summary>
        private CancellationToken _cancellationToken;
        private Thread _thread;
        /// <summary>
        /// True only after a handshake and subscription both went out; StopListening resets it so
        /// TrySetup does the handshake again.
        /// </summary>
        public bool SetupComplete
        {
            get;
            private set;
        }
        public bool IsListening
        {
            get
            {
                // Copying the field to a local keeps the null check and IsAlive on the same thread
                // object.
                Thread thread = _thread;
                return thread != null && thread.IsAlive;
            }
        }
        /// <summary>
        /// Reused for every packet: Deserialize writes into it by ref.
        /// </summary>
        private ACUdpCarInfo _carInfo;
        /// <summary>
        /// Returns true at once if already set up; otherwise handshake (operation 0), response,
        /// subscribe (operation 1). Any exception logs its type and returns false with
        /// SetupComplete still false.
        /// </summary>
        public unsafe bool TrySetup()
        {
            if (SetupComplete)
            {
                return true;
            }
            try
            {
                // A fresh token source for each attempt, so one cancelled by an earlier
                // StopListening does not stop the new loop.
                _cts = new CancellationTokenSource();
                _udpClient = new UdpClient();
                // Connecting fixes the default remote endpoint, so the Send calls below need no
                // address.
                _udpClient.Connect("127.0.0.1", 9996);
                ErrorInformer.AddMessage("AC UDP client connected to 127.0.0.1:9996");
                var handshaker = new ACUdpHandshaker();
                handshaker.Identifier = 1;
                handshaker.Version = 1;
                handshaker.OperationId = 0;
                // With Pack = 1 the size is 12 bytes: three 4-byte ints, identifier 1, version 1,
                // operation 0.
                _udpClient.Send(StructUtil.Serialize<ACUdpHandshaker>(handshaker, 0U), sizeof(ACUdpHandshaker));
                ErrorInformer.AddMessage("AC UDP sent handshaker");


                var ipAddress = IPAddress.Parse("127.0.0.1");
                _remoteEp = new IPEndPoint(ipAddress, 9996);

                // Receive blocks the calling thread until a datagram arrives.
                byte[] rx = _udpClient.Receive(ref _remoteEp);
                ACUdpHandshakerResponse resp = StructUtil.Deserialize<ACUdpHandshakerResponse>(rx, 0U);
                ErrorInformer.AddMessage($"AC UDP received handshaker response: {resp.Identifier}");
                
                // Reuses the handshake struct: operation 1 subscribes to updates, and the
                // identifier sent is the one from the response.
                handshaker.OperationId = 1;
                handshaker.Identifier = (int)resp.Identifier;
                _udpClient.Send(StructUtil.Serialize<ACUdpHandshaker>(handshaker, 0U), sizeof(ACUdpHandshaker));
            }
            catch (Exception ex)
            {
                // Only the exception's type is logged, not its message.
                ErrorInformer.AddMessage($"AC UDP failed to subscribe to RT car info data | {ex.GetType()}");
                return false;
            }
            ErrorInformer.AddMessage("AC UDP subscribed to RT car info data");
            // Reached only after both sends and the receive succeeded.
            SetupComplete = true;
            return true;
        }

        

        /// <summary>
        /// Runs the receive loop on a new thread; call it after TrySetup has created _udpClient.
        /// </summary>
        public void StartListening()
        {
            _thread = new Thread(SetupForListening);
            _thread.Start();
        }
        /// <summary>
        /// Before each receive, checks that the socket is connected, cancellation has not been
        /// requested and DebugManager.IsPlaying is true, then awaits one datagram and parses it. A
        /// cancellation is therefore noticed after the next datagram or when disposal ends the
        /// pending receive.
        /// </summary>
        private async void SetupForListening()
        {
            try
            {
                // A socket that exists but is not connected returns here; a null Client falls
                // through and the loop condition ends at once.
                if (_udpClient.Client != null && !_udpClient.Client.Connected)
                {
                    return;
                }

                _cancellationToken = _cts.Token;
                while (_udpClient.Client != null && _udpClient.Client.Connected && !_cancellationToken.IsCancellationRequested && DebugManager.IsPlaying)
                {
                    var result = await  _udpClient.ReceiveAsync();
                    ParseCarInfoBuffer(result.Buffer);
                }
            }
            catch (ObjectDisposedException)
            {
                //Already freed
            }
            catch (SocketException)
            {
                // Socket errors end the loop without a report, whether or not cancellation was
                // requested.
                if (_cts.IsCancellationRequested) return;
            }
            catch (Exception ex)
            {
                // Any other failure is reported and ends the loop.
                ErrorInformer.AddException(ex);
            }
        }
        /// <summary>
        /// Null buffers are skipped; others are decoded from offset 0 into _carInfo, and only
        /// car-info packets update the LED dictionary.
        /// </summary>
        private void ParseCarInfoBuffer(byte[] buffer)
        {
            if (buffer == null)
            {
                return;
            }
            StructUtil.Deserialize<ACUdpCarInfo>(buffer, ref this._carInfo, 0);
            // 97 is the character 'a', the identifier car-info packets carry; other packets are
            // still written into _carInfo but change nothing else.
            if (this._carInfo.Identifier != 97) 
            {
                return;
            }
            // Written on every car-info packet, so the dictionary always holds the latest ABS and
            // TC states.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, _carInfo.IsAbsInAction);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, _carInfo.IsTcInAction);
        }

      
        /// <summary>
        /// Cancellation and SetupComplete are cleared before any socket work, so a later TrySetup
        /// redoes the full handshake even if the steps below fail.
        /// </summary>
        public unsafe void StopListening()
        {
            // Cancelling before disposing means the receive loop sees a requested cancellation
            // when disposal ends its pending receive.
            _cts.Cancel();
            SetupComplete = false;
            if (_udpClient?.Client != null && _udpClient.Client.Connected)
            {
                // The dismiss (operation 3) goes out only while a listener thread is alive.
                if (IsListening)
                {
                    var handshaker = new ACUdpHandshaker
                    {
                        Identifier = 1,
                        Version = 1,
                        OperationId = 3
                    };
                    try
                    {
                        _udpClient.Send(StructUtil.Serialize<ACUdpHandshaker>(handshaker, 0U), sizeof(ACUdpHandshaker));
                    }
                    catch (Exception e)
                    {
                        // A failed dismiss is reported, and the client is still disposed
                        // afterwards.
                        ErrorInformer.AddException(e);
                    }
                }
                // Disposing ends a pending ReceiveAsync, which is how the loop leaves its await.
                _udpClient.Dispose();
            }
            // Join waits at most 1000 ms; a timeout only logs a message and the method returns
            // anyway.
            if (_thread != null && _thread.IsAlive && !_thread.Join(1000))
            {
                ErrorInformer.AddMessage("AC UDP thread did not stop in time");
            }
        }
    }
}
