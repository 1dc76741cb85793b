/*
 * Ties a gamepad thread to its CommunicationThread so both are shut down together. Dispose waits
 * up to 15 ms for the thread, logs a thread still running or any exception from Join, and then
 * disposes the CommunicationThread in every case.
 */
using System;
using System.Threading;

namespace QuavaVex.Services.DAO.DataObjects
{
    public class GamepadThreadHandler : IDisposable
    {
        private readonly Thread _thread;
        public readonly CommunicationThread CommunicationThread;

        public GamepadThreadHandler(Thread thread, CommunicationThread communicationThread)
        {
            _thread = thread;
            CommunicationThread = communicationThread;
        }

        #region IDisposable Support
        public void Dispose()
        {
            try
            {
                _thread.Join(15);

                if (_thread.IsAlive)
                {
                    ErrorInformer.AddErrorMessage("GamepadThreadHandler disposal - wait for gamepad thread join took too long - leaving to finish naturally to prevent memory corruption");
                }
            }
            catch (Exception e)
            {
                // Join throws ThreadStateException for a thread that was never started; logging it
                // keeps the dispose below from being skipped.
                ErrorInformer.AddException(e);
            }
            
            CommunicationThread.Dispose();
        }
        #endregion
    }
}
