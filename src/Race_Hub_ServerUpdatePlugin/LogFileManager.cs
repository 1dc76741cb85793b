/*
 * Drains the messages queued in ErrorInformer into a text file, writing one line per message as
 * its type and text. Awake creates the logs folder and names the file. Update and
 * OnApplicationQuit then append whatever is waiting, so messages queued after the last frame still
 * reach the file on quit.
 */
using System;
using System.IO;
using QuavaVex.Services;
using ServicesAndManagers;

namespace Race_Hub_ServerUpdatePlugin
{
    /// <summary>
    /// Writes the messages queued in ErrorInformer to this run's log file in the logs folder.
    /// </summary>
    public class LogFileManager : SingletonMonoBehaviour<LogFileManager>
    {
        public static readonly string PathToLogsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
            "\\Calvelin SimSports\\RaceHub\\Logs\\";

        public static string PathToLogFile { get; private set; }

        private void Awake()
        {
            Directory.CreateDirectory(PathToLogsDirectory);
            // The name carries the start time to the second, so each run gets its own file; two
            // runs started in the same second would append to the same one.
            PathToLogFile = PathToLogsDirectory + "Log " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".txt";
        }

        private void Update()
        {
            WriteQueuedMessages();
        }

        private void OnApplicationQuit()
        {
            WriteQueuedMessages();
        }

        private static void WriteQueuedMessages()
        {
            // Returning early keeps the file from being opened, or created, on frames with nothing
            // to write.
            if (ErrorInformer.ErrorInfoContainers.IsEmpty)
            {
                return;
            }

            using (var writer = File.AppendText(PathToLogFile))
            {
                while (ErrorInformer.ErrorInfoContainers.TryDequeue(out var container))
                {
                    writer.WriteLine(container.Type + ": " + container.Info);
                }
            }
        }
    }
}
