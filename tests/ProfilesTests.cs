/*
 * Checks that LED and display profiles are written on first start, survive a restart after UI
 * changes, and round-trip through export and import. DeleteProfiles empties the stored profile
 * folders so a run starts as a first start. Run starts the program with console output captured.
 * When the program ends, Run collects the exceptions from that output and from the program's log
 * file. It keeps only those that mention a class in Ours, and the tests expect that list to be
 * empty.
 */
using System;
using System.IO;
using System.Linq;
using Mediators.LedRendering;
using SFB;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProfilesTests
    {
        /// <summary>Classes of the profile store and the LED/display mediators it is joined to.</summary>
        private static readonly string[] Ours =
        {
            "ProfileManager", "LEDEffectService", "DisplayLayout", "LedMediatorMaster", "LedMediatorBase", "LedMediatorBrightness",
            "LedMediatorCarAssists", "LedMediatorIdleMode", "MediatorDisplay", "CameraRenderer", "DeviceRenderingDirector", "LedPrefab", "LEDPrefab"
        };

        /// <summary>
        /// Deletes each folder recursively and skips folders that do not exist, so a clean machine
        /// does not throw here.
        /// </summary>
        private static void DeleteProfiles()
        {
            foreach (string folder in new[] { "LED", "Display" })
            {
                string path = ProfileFolders.profileFolderAppdata + "/" + folder;
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        /// <summary>Starts the program, runs the test's part and returns the exceptions logged in our classes.</summary>
        private static string[] Run(Action during)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured so exceptions the engine prints can be scanned after the
            // run.
            Console.SetOut(log);
            try
            {
                using (new ProgramRun())
                {
                    // The program is stepped before the test's part, so that part runs against a
                    // program that has already advanced.
                    Engine.Step(10);
                    during();
                }
            }
            finally
            {
                // Restored in finally, even if startup or the test's part throws, so later tests
                // do not write into this writer.
                Console.SetOut(console);
            }
            // Exceptions the engine logs, and those the program's error queue wrote to its log file.
            string logged = log + File.ReadAllText(Race_Hub_ServerUpdatePlugin.LogFileManager.PathToLogFile);
            // Only an "Exception: " that follows a newline starts an entry, and Skip(1) drops the
            // text before the first one. Each entry keeps its first line and the "  at " lines
            // right after it. For example, "\nException: boom\n  at ProfileManager.Load()\nnext"
            // becomes "boom\n  at ProfileManager.Load()" and is kept because it names
            // ProfileManager.
            return logged.Replace("\nException: ", "\n[Exception]").Split(new[] { "[Exception]" }, StringSplitOptions.None).Skip(1)
                .Select(e => e.Split('\n')).Select(lines => string.Join("\n", lines.Take(1).Concat(lines.Skip(1).TakeWhile(l => l.StartsWith("  at ")))))
                .Where(e => Ours.Any(e.Contains)).ToArray();
        }

        [Fact]
        public void FirstStartWritesTheDefaultProfilesAndTheMediatorsRunWithoutDevices()
        {
            DeleteProfiles();
            string[] errors = Run(() =>
            {
                foreach (string folder in new[] { ProfileManagerHandler.LED.defaultSavePath, ProfileManagerHandler.Display.defaultSavePath })
                {
                    Assert.True(File.Exists(folder + "/Default.json"), folder);
                    // The info file is named after the folder's last segment; for a folder ending
                    // in LED it is LED.profileInfo.
                    Assert.True(File.Exists(folder + "/" + Path.GetFileName(folder) + ".profileInfo"), folder);
                }
                Assert.Equal("Default", ProfileManagerHandler.LED.GetCurrentProfile().id);
                Assert.Equal("Default", ProfileManagerHandler.Display.GetCurrentProfile().id);
                Assert.Equal(4, ProfileManagerHandler.LED.GetCurrentProfileSerializablesSingle().deviceDefaultColor.Count);
                // Runs further steps with no device connected, so any mediator exception raised
                // while idle shows up in errors.
                Engine.Step(30);
            });
            Assert.Empty(errors);
        }

        [Fact]
        public void AddedUpdatedAndDefaultProfilesPersistAcrossStarts()
        {
            DeleteProfiles();
            string[] errors = Run(() =>
            {
                var display = ProfileManagerHandler.Display;
                var track = ProfileManagerHandler.ProfileBuilderDisplay.BuildProfileFromCurrentSetup();
                track.name = "Track";
                track.GetSerializablesSingle().layoutName = "Endurance";
                display.UpdateOrAddProfile(track);
                // The test expects index 1 to be the added Track profile, after Default at index
                // 0.
                display.SetCurrentProfile(1);
                // Making Track the default is what the second run relies on to find Track current
                // at startup.
                display.SetDefaultProfileToCurrent();
                Engine.Step(2);
                // The flag notification toggle of the display screen updates the current profile.
                bool flags = MediatorDisplayLayout.GetFlagNotificationsEnabled();
                UnityEngine.Object.FindObjectsOfType<ToggleButtonHandler>(true).Single(t => t.name == "flagNotificationToggle").button.onClick.Invoke();
                // One click inverts the stored flag, compared against the value read before the
                // click.
                Assert.Equal(!flags, display.GetCurrentProfileSerializablesSingle().flagNotifications);

                // The idle brightness slider of the LED screen saves the LED default profile when its drag ends.
                var slider = UnityEngine.Object.FindObjectsOfType<SliderHandler>(true).Single(s => s.name == "idleModeBrightnessSlider");
                slider.slider.value = 0.5f;
                slider.OnSliderValueChangedPointerUp();
                // A slider value of 0.5 is stored as 0.55 (to 3 decimals), so the slider value is
                // not saved as is.
                Assert.Equal(0.55f, ProfileManagerHandler.LED.GetCurrentProfileSerializablesSingle().idleModeBrightness, 3);
            });
            Assert.Empty(errors);

            // A new process starts with the classes' own values.
            LedMediatorMaster.IdleModeBrightness = 1f;
            // No DeleteProfiles here, so this start reads the files the first run wrote.
            Run(() =>
            {
                var current = ProfileManagerHandler.Display.GetCurrentProfile();
                Assert.Equal("Track", current.name);
                Assert.Equal("Endurance", current.GetSerializablesSingle().layoutName);
                Assert.Equal(current.GetSerializablesSingle().flagNotifications, MediatorDisplayLayout.GetFlagNotificationsEnabled());
                Assert.Equal(2, MediatorDisplayLayout.GetLayoutNames().IndexOf("Endurance"));
                // IdleModeBrightness was reset to 1 before this run, so 0.55 can only come from
                // the saved LED profile.
                Assert.Equal(0.55f, LedMediatorMaster.IdleModeBrightness, 3);
            });
        }

        [Fact]
        public void ExportWritesTheProfileAsJsonAndImportAddsIt()
        {
            DeleteProfiles();
            string file = Path.Combine(Path.GetTempPath(), "exported-led-profile.json");
            // Removes any earlier export so the Contains check reads this run's file.
            File.Delete(file);
            Run(() =>
            {
                var led = ProfileManagerHandler.LED;
                var shared = ProfileManagerHandler.ProfileBuilderLED.BuildProfileFromCurrentSetup();
                shared.name = "Shared";
                shared.GetSerializablesSingle().idleModeBrightness = 0.3f;
                // The export is then expected at this path.
                StandaloneFileBrowser.NextSavePath = file;
                led.ExportProfile(shared);
                // Expects indented JSON, with a space after the colon.
                Assert.Contains("\"name\": \"Shared\"", File.ReadAllText(file));

                led.ImportProfile(file);
                led.SetCurrentProfile(1);
                // The imported profile keeps the exported id and is expected at index 1, after
                // Default.
                Assert.Equal(shared.id, led.GetCurrentProfile().id);
                Assert.Equal(0.3f, led.GetCurrentProfileSerializablesSingle().idleModeBrightness);
                // Import also stores the profile in the LED folder under its name.
                Assert.True(File.Exists(led.defaultSavePath + "/Shared.json"));
            });
        }
    }
}
