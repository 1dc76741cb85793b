using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using WindowsNative;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the program as its start does (boot scene first) and steps the player loop on the
    /// test's thread; Dispose quits it and clears the engine.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public static readonly string SettingsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvelin SimSports", "RaceHub", "Settings");

        public static readonly string SettingsFile = Path.Combine(SettingsDirectory, "RaceHub Settings.json");

        /// <summary>
        /// The cloud storage is out of reach in tests (a closed port on 127.0.0.1) unless the
        /// environment names one (the storage emulator, which gets the update blobs); no fake device is plugged in unless a test plugs one.
        /// </summary>
        static ProgramRun()
        {
            Environment.SetEnvironmentVariable("FAKE_DEVICES", Environment.GetEnvironmentVariable("FAKE_DEVICES") ?? "none");
            if (Environment.GetEnvironmentVariable("CLOUD_STORAGE_CONNECTION_STRING") == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Environment.SetEnvironmentVariable("CLOUD_STORAGE_CONNECTION_STRING", $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;SharedAccessSignature=sv=2019-12-12&sig=none");
            }
            else
            {
                // The program reads the online versions once a process, so the blobs go in before its first start.
                UpdatesTests.PutBlobsIn();
            }
        }

        /// <param name="warningAnswered">The user has answered the photosensitivity warning before
        /// ("don't show again"), so it does not cover other dialogs; false leaves the saved
        /// settings as they are.</param>
        public ProgramRun(bool waitForMainScene = true, bool warningAnswered = true)
        {
            Engine.Reset();
            User32.Window.Minimized = false;
            SceneManager.sceneLoaded -= AnswerWarning;
            if (warningAnswered)
            {
                SceneManager.sceneLoaded += AnswerWarning;
            }
            Start.Program.RegisterScenes();
            SceneManager.LoadScene(Start.Program.BootSceneName);
            if (waitForMainScene)
            {
                Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == Start.Program.MainSceneName, 30), "the main scene did not load");
                Engine.Step(5);
            }
        }

        private static void AnswerWarning(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == Start.Program.MainSceneName)
            {
                SceneManager.sceneLoaded -= AnswerWarning;
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain, true);
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            }
        }

        /// <summary>Presses a mouse button over a screen position, moves the mouse to another and lets the button go there.</summary>
        public static void Mouse(int button, Vector3 from, Vector3 to)
        {
            Input.SetMousePosition(from);
            Engine.Step(2);
            Input.PressMouseButton(button);
            Engine.Step(2);
            Input.SetMousePosition(to);
            Engine.Step(2);
            Input.ReleaseMouseButton(button);
            Engine.Step(2);
        }

        /// <summary>Steps frames, about 50 a second, until the condition holds or the frames (5 seconds by default) passed.</summary>
        public static bool Until(Func<bool> condition, int frames = 250)
        {
            return Engine.StepUntil(() =>
            {
                Thread.Sleep(20);
                return condition();
            }, frames);
        }

        public void Dispose()
        {
            Application.Quit();
            Engine.Reset();
        }
    }
}
