/*
 * Tests how the program creates, migrates and repairs its settings file. Each test first empties
 * the settings folder of both the JSON file and the older XML file. The tests read the saved JSON
 * directly to compare its BoolSettings array with the enum, and they restart the program to check
 * that a value survives. On the first start, warningAnswered false keeps the photosensitivity
 * answers from being written, so every bool default stays false. Because of the assembly's
 * no-parallel setting, the tests run one at a time over the user's real settings folder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Race_Hub_Scripts.Events;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Each entry holds a numeric Key, which is the enum value, and a Val.
        /// </summary>
        private static JArray BoolSettings() => (JArray)JObject.Parse(File.ReadAllText(ProgramRun.SettingsFile))["BoolSettings"];

        private static void DeleteSettings()
        {
            // The folder is created first because File.Delete throws when the directory is
            // missing, while it does nothing for a missing file.
            Directory.CreateDirectory(ProgramRun.SettingsDirectory);
            File.Delete(ProgramRun.SettingsFile);
            File.Delete(Path.Combine(ProgramRun.SettingsDirectory, "RaceHub Settings.xml"));
        }

        [Fact]
        public void FirstStartWritesDefaultsAndSettersSaveRaiseAndPersist()
        {
            DeleteSettings();
            using (new ProgramRun(warningAnswered: false))
            {
                var saved = BoolSettings();
                Assert.Equal(Enum.GetValues(typeof(RaceHubSettingsBool)).Length, saved.Count);
                Assert.All(saved, s => Assert.False((bool)s["Val"]));

                RaceHubSettingChangedEventArgs raised = null;
                EventHandler<RaceHubSettingChangedEventArgs> handler = (_, e) => raised = e;
                SettingsManager.RaceHubSettingChangedEvent += handler;
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.HideWhenMinimized, true);
                SettingsManager.RaceHubSettingChangedEvent -= handler;

                Assert.Equal(RaceHubSettingsBool.HideWhenMinimized, raised.Setting);
                // The setter has raised the event and written the file before it returns.
                Assert.True((bool)BoolSettings().Single(s => (int)s["Key"] == (int)RaceHubSettingsBool.HideWhenMinimized)["Val"]);
            }
            // The second run starts from the file written above.
            using (new ProgramRun())
            {
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.HideWhenMinimized));
            }
        }

        [Fact]
        public void OldXmlSettingsAreImportedOnceAndDeleted()
        {
            DeleteSettings();
            string xml = Path.Combine(ProgramRun.SettingsDirectory, "RaceHub Settings.xml");
            // NoSuchSetting is not an enum member; the test expects only the known setting to be
            // imported and the JSON to end with exactly one entry per member.
            File.WriteAllText(xml, "<RaceHubSettings><BoolSettings><LowSpecRenderingMode>true</LowSpecRenderingMode><NoSuchSetting>true</NoSuchSetting></BoolSettings></RaceHubSettings>");
            using (new ProgramRun())
            {
                Assert.False(File.Exists(xml));
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.LowSpecRenderingMode));
                Assert.Equal(Enum.GetValues(typeof(RaceHubSettingsBool)).Length, BoolSettings().Count);
            }
        }

        [Fact]
        public void MissingKeysAreAddedAndUnknownOnesDropped()
        {
            DeleteSettings();
            // Key 4 comes twice, true and then false, and key 500 is no enum value; the file also
            // has no IntSettings, which the program must add.
            File.WriteAllText(ProgramRun.SettingsFile, "{\"RaceHubVersion\":\"1.0.0\",\"BoolSettings\":[{\"Key\":4,\"Val\":true},{\"Key\":500,\"Val\":true},{\"Key\":4,\"Val\":false}]}");
            using (new ProgramRun())
            {
                var saved = BoolSettings();
                Assert.Equal(Enum.GetValues(typeof(RaceHubSettingsBool)).Length, saved.Count);
                Assert.DoesNotContain(saved, s => (int)s["Key"] == 500);
                Assert.True(SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartMinimized));
                Assert.NotNull(JObject.Parse(File.ReadAllText(ProgramRun.SettingsFile))["IntSettings"]);
                // This is reset so that later runs sharing this settings folder do not start with
                // it on.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.StartMinimized, false);
            }
        }
    }
}
