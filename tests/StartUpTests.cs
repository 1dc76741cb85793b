/*
 * Start-up tests that each run the whole program through ProgramRun, and disposing it ends the
 * run, so state carries from one run to the next only through files and the registry. A setting
 * saved in one run is read at the next start. The minimized start and the start-with-Windows value
 * are therefore checked across several runs in a row. Tests that turn a setting on set it back to
 * off before their last run ends. The last test starts a second process while a run is alive and
 * reads its standard output to see which scenes it loads.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QuavaVex.Services;
using Race_Hub_ServerUpdatePlugin;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.SceneManagement;
using WindowsNative;
using Xunit;

namespace Tests
{
    public class StartUpTests
    {
        /// <summary>
        /// The per-user Run key of the registry; a value under it names a program that Windows
        /// starts at sign-in.
        /// </summary>
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void BootSceneLoadsTheMainSceneWhoseServicesWake()
        {
            // Removing the settings file makes this run a first start, so the file found below can
            // only have been written by this run.
            if (File.Exists(ProgramRun.SettingsFile))
            {
                File.Delete(ProgramRun.SettingsFile);
            }
            using (new ProgramRun())
            {
                // Passing true includes inactive objects, so no boot-scene UI may remain, not even
                // hidden, once the main scene is up.
                Assert.Empty(Object.FindObjectsOfType<BootUpUI>(true));
                Assert.NotNull(SettingsManager.Instance);
                Assert.True(File.Exists(ProgramRun.SettingsFile));
                Assert.False(ResolutionChangeUtil.resolutionChangeHappening);
            }
        }

        [Fact]
        public void BootWindowIsCentredWithoutBordersAndMinimizedWhenStartMinimizedIsOn()
        {
            // The first run only saves StartMinimized; it takes effect at the next start, which
            // the second run checks.
            using (new ProgramRun())
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartMinimized, true);
            }
            using (new ProgramRun())
            {
                Assert.Equal(810, User32.Window.X);
                Assert.Equal(340, User32.Window.Y);
                Assert.False(User32.Window.HasBorders);
                Assert.True(User32.Window.Minimized);
                // Switched back off inside the second run, so the third run shows that the saved
                // value is read again at start.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartMinimized, false);
            }
            using (new ProgramRun())
            {
                Assert.False(User32.Window.Minimized);
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndDeletesTheRunValue()
        {
            using (new ProgramRun())
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, true);
                // The expected value is the executable beside the data folder, named after the
                // product; GetFullPath resolves the "/../" so the string matches exactly.
                string expected = Path.GetFullPath(Application.dataPath + "/../" + Application.productName + ".exe");
                Assert.Equal(expected, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("RaceHub"));

                // Turning the setting off removes the value rather than emptying it, so GetValue
                // returns null.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, false);
                Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("RaceHub"));

                // Left on when the run ends so the saved setting outlives the run.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, true);
            }
            // Opened writable (true), which DeleteValue needs; the setting stays on while its
            // registry value is gone.
            Registry.CurrentUser.OpenSubKey(RunKey, true).DeleteValue("RaceHub");
            using (new ProgramRun())
            {
                // The saved setting writes the value again at the next start.
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("RaceHub"));
                // Turned off so the value is removed again before the run ends.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartWithWindows, false);
            }
        }

        [Fact]
        public void MessagesGivenToErrorInformerReachTheLogFile()
        {
            using (new ProgramRun())
            {
                // A distinctive marker, so a match in the log cannot come from other text.
                ErrorInformer.AddMessage("log file marker 4711");
                // One engine step runs before the file is read, giving the program a frame in
                // which to write the message.
                Engine.Step();
                Assert.Contains("log file marker 4711", File.ReadAllText(LogFileManager.PathToLogFile));
            }
        }

        [Fact]
        public void SecondInstanceQuitsWithoutLoadingTheMainScene()
        {
            using (new ProgramRun())
            {
                // The second instance is Start.exe in the folder of the assembly that holds
                // Start.Program, started under mono.
                string exe = Path.Combine(Path.GetDirectoryName(typeof(Start.Program).Assembly.Location), "Start.exe");
                var info = new ProcessStartInfo("mono", "\"" + exe + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (var second = Process.Start(info))
                {
                    // Standard output is read asynchronously before the wait, so a full output
                    // pipe cannot hold the child up while WaitForExit blocks.
                    var output = second.StandardOutput.ReadToEndAsync();
                    // Waits at most 30000 ms; a child still running is killed so no stray process
                    // outlives the test, and the assert then reports the timeout.
                    bool exited = second.WaitForExit(30000);
                    if (!exited)
                    {
                        second.Kill();
                    }
                    Assert.True(exited);
                    // The second instance must reach the boot scene and quit before loading the
                    // main scene.
                    Assert.Contains("Loading scene BootUp", output.Result);
                    Assert.DoesNotContain("Loading scene Main", output.Result);
                }
            }
        }
    }
}
