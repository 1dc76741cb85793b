/*
 * Drives the game settings screen through its Unity objects. Most tests open several ProgramRun
 * scopes one after another, so a setting made in one run is checked after a fresh start in the
 * next. The helpers at the end find objects by name, open the screen through its menu buttons when
 * it is not open yet, and read the texts of the dialogs under the dialog spawn location. Settings
 * folders under the user's local application data, temporary game folders and a registry key are
 * created along the way and removed in finally blocks, so one test's saved state does not reach
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using MenuHandling.DialogBoxes;
using Microsoft.Win32;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using StandInGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.ProgramRun;

namespace Tests
{
    /// <summary>
    /// The game settings screen as the start puts it into the main scene: a row per game, with
    /// its ports, folder, plugin and device-file patch, the detected game, and the dialog of the
    /// data a game supports.
    /// </summary>
    public class GameScreenTests
    {
        /// <summary>
        /// The program's settings folder; the tests delete its UDP_Config and Game_Config
        /// subfolders afterwards, so each test starts from the defaults.
        /// </summary>
        private static readonly string UserData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvelin SimSports", "RaceHub");

        [Fact]
        public void APortSetOnTheScreenIsSavedAndListenedOnAtTheNextStartWhileABadPortGivesItsDialog()
        {
            try
            {
                using (new ProgramRun())
                {
                    // Before anything is saved, the GRID Legends row shows the default incoming
                    // port 20777.
                    GameSettingItemHandler item = Item(Sim_ID.GridL);
                    Assert.Equal("20777", item.inputFieldPortIn.text);
                    // Saving a new incoming port writes it into UDP_Receive.ini at once, with no
                    // restart.
                    SavePorts(Sim_ID.GridL, "20932", "");
                    Assert.Contains("port = 20932", File.ReadAllText(Path.Combine(UserData, "UDP_Config", "UDP_Receive.ini")));
                    Assert.Contains("gameSuccessTitleInputOutput", DialogTexts());

                    // Port 80 is refused with an out-of-range message.
                    SavePorts(Sim_ID.GridL, "80", "");
                    Assert.Contains("OutOfRange", DialogTexts());
                    // 20940 is first saved as the forwarding port; then using 20940 as the
                    // incoming port clashes with it and gives both the forwarding message and the
                    // input error title.
                    SavePorts(Sim_ID.GridL, "20932", "20940");
                    SavePorts(Sim_ID.GridL, "20940", "20940");
                    Assert.Contains("UsedForForwarding", DialogTexts());
                    Assert.Contains("gameErrorTitleInput", DialogTexts());
                    // After the refused saves, the row still shows 20932, the last port saved
                    // successfully.
                    Assert.Equal("20932", Item(Sim_ID.GridL).inputFieldPortIn.text);

                    // Leaving through the info button deactivates the settings screen.
                    Named("ButtonSettingsInfo").GetComponent<Button>().onClick.Invoke();
                    Assert.False(Named("GameSettings").activeInHierarchy);
                }
                // A new run with a game sending to 20932 shows that the saved port survives a
                // restart and is the one the program listens on.
                using (new ProgramRun())
                using (var game = new StandInGame("gridlegends", 20932))
                {
                    Assert.Equal("20932", Item(Sim_ID.GridL).inputFieldPortIn.text);
                    Assert.True(Until(() =>
                    {
                        // The packet is sent again on each poll, because a UDP packet sent before
                        // the listener is open is lost.
                        game.Send(new CodemastersPacket { Speed = 20, Rpm = 4200, Gear = 3 }.ToBytes());
                        return GameDataMediator.GetGameDataFloat(GameDataIdentifier.Rpm) == 4200;
                    }));
                }
            }
            finally
            {
                // Both settings folders are removed even when an assertion fails.
                Delete(Path.Combine(UserData, "UDP_Config"));
                Delete(Path.Combine(UserData, "Game_Config"));
            }
        }

        /// <summary>
        /// GRID Legends marks speed, rpm and gear but no fuel, flags or pit limiter, all of which
        /// the scene's service always shows when a game marks them.
        /// </summary>
        [Fact]
        public void TheSupportedDataDialogListsWhatTheGameMarks()
        {
            using (new ProgramRun())
            {
                GameDataSupportedService.SpawnGameEffectDialog(Sim_ID.GridL);
                Assert.Contains("Supported data: GRID Legends", DialogTexts());
                // The dialog texts are joined into one string, so each entry can be searched
                // whatever object holds it.
                string list = string.Join("\n", DialogTexts());
                // Gear is the first entry, in the TextMeshPro indent markup the list uses.
                Assert.Contains("1. <indent=5%>Gear</indent>", list);
                // Names are matched between '>' and '<', so a name does not match inside a longer
                // one.
                Assert.Contains(">Rpm<", list);
                Assert.Contains(">Speed<", list);
                Assert.DoesNotContain(">Fuel<", list);
                Assert.DoesNotContain(">PitLimiter<", list);
                Assert.DoesNotContain(">FlagGreen<", list);
            }
        }

        [Fact]
        public void TheScreenShowsTheDetectedGameAndItsConnectionAndASteamGamesFolder()
        {
            // A temporary Steam folder: its steamapps/libraryfolders.vdf points at a separate
            // library, and that library holds the app manifest and the game folder.
            string steam = Path.Combine(Path.GetTempPath(), "steam-" + Guid.NewGuid().ToString("N"));
            string library = Path.Combine(steam, "library");
            string gameFolder = Path.Combine(library, "steamapps", "common", "GRID Legends");
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            Directory.CreateDirectory(gameFolder);
            // The library list gives the library path and lists the same app id that the manifest
            // below names GRID Legends.
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t\t\"apps\"\n\t\t{\n\t\t\t\"1307710\"\t\t\"0\"\n\t\t}\n\t}\n}\n");
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_1307710.acf"),
                "\"AppState\"\n{\n\t\"appid\"\t\t\"1307710\"\n\t\"name\"\t\t\"GRID Legends\"\n}\n");
            try
            {
                // SteamPath in the current user's Steam registry key is what leads the program to
                // the temporary folder.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam"))
                {
                    key.SetValue("SteamPath", steam);
                }
                using (new ProgramRun())
                using (var game = new StandInGame("gridlegends", GlobalData.GetUDPinfo(Sim_ID.GridL).UDP_Port))
                {
                    GameSettingItemHandler item = Item(Sim_ID.GridL);
                    Assert.Contains(item, Handler().ItemHandlersActive);
                    // Both paths are reduced to full paths with forward slashes and no trailing
                    // slash before comparison, because the saved path may use backslashes and end
                    // with one.
                    Assert.Equal(Path.GetFullPath(gameFolder).TrimEnd('/'), Path.GetFullPath(item.game.GameSaveInfo.gamePath.Replace('\\', '/')).TrimEnd('/'));
                    // Dirt 4 is not in the library, so its row stays inactive.
                    Assert.Contains(Item(Sim_ID.Dirt4), Handler().ItemHandlersInactive);

                    TextMeshProUGUI detected = Child<TextMeshProUGUI>(UnityEngine.Object.FindObjectOfType<GameSettingMediator>(), "gameDetectedText");
                    // The detected text reads Connected only while packets keep arriving, and it
                    // empties once the game has exited.
                    Assert.True(Until(() =>
                    {
                        game.Send(new CodemastersPacket { Speed = 20, Rpm = 3000, Gear = 2 }.ToBytes());
                        return detected.text == "GRID Legends gameDetectedlocalizedStr | gameDetectedStatuslocalizedStr Connected";
                    }), detected.text);
                    game.Exit();
                    Assert.True(Until(() => detected.text == string.Empty), detected.text);
                }
            }
            finally
            {
                // The whole Valve key is removed, so later runs find no path to the deleted
                // folder.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve");
                Delete(steam);
            }
        }

        /// <summary>
        /// Dirt 4 (its device file can be patched, so its folder can be changed) is added with a
        /// folder, changed to another and to one that does not exist, and removed; its plugin is
        /// installed and uninstalled with the markers and buttons following.
        /// </summary>
        [Fact]
        public void AGamesFolderIsAddedChangedAndRemovedAndItsPluginInstalledAndUninstalled()
        {
            string first = Path.Combine(Path.GetTempPath(), "dirt4-" + Guid.NewGuid().ToString("N"));
            string second = first + "-moved";
            Directory.CreateDirectory(first);
            Directory.CreateDirectory(second);
            try
            {
                using (new ProgramRun())
                {
                    // Adding the folder in one run makes the row active; the next run checks that
                    // it was saved.
                    EnterFolder(Item(Sim_ID.Dirt4).buttonAddGame, first);
                    Assert.Contains(Item(Sim_ID.Dirt4), Handler().ItemHandlersActive);
                }
                using (new ProgramRun())
                {
                    GameSettingItemHandler item = Item(Sim_ID.Dirt4);
                    // The saved path gets a trailing backslash.
                    Assert.Equal(first + "\\", item.game.GameSaveInfo.gamePath);
                    Assert.True(item.buttonRemoveGame.gameObject.activeSelf);
                    // Before installation, the gray check and info markers show a folder that is
                    // known but has no plugin.
                    Assert.True(Marker(item, "checkGrayMarker") && Marker(item, "infoMarker"));

                    // Installing swaps the markers and buttons; uninstalling clears both check
                    // markers and leaves the game disabled.
                    item.buttonInstallPlugin.onClick.Invoke();
                    Engine.Step(3);
                    Assert.Contains("gamePluginInstallSuccessTitle", DialogTexts());
                    Assert.True(Marker(item, "checkMarker") && !Marker(item, "infoMarker"));
                    Assert.True(item.buttonUninstallPlugin.gameObject.activeSelf && !item.buttonInstallPlugin.gameObject.activeSelf);
                    item.buttonUninstallPlugin.onClick.Invoke();
                    Engine.Step(3);
                    Assert.Contains("gamePluginUninstallSuccessTitle", DialogTexts());
                    Assert.False(Marker(item, "checkMarker") || Marker(item, "checkGrayMarker"));
                    Assert.True(item.buttonInstallPlugin.gameObject.activeSelf);
                    Assert.Equal(is_enabled.Disabled, GlobalData.GetEnabledState(Sim_ID.Dirt4).isEnabled);

                    // A change to an existing folder succeeds; a change to a missing one fails and
                    // keeps the previous path, as the next run confirms.
                    EnterFolder(item.buttonChangePath, second);
                    Assert.Contains("gameFolderChangeSuccessTitle", DialogTexts());
                    EnterFolder(Item(Sim_ID.Dirt4).buttonChangePath, second + "-missing");
                    Assert.Contains("gameFolderChangeFailTitle", DialogTexts());
                    Assert.Equal(second + "\\", Item(Sim_ID.Dirt4).game.GameSaveInfo.gamePath);
                }
                using (new ProgramRun())
                {
                    Assert.Equal(second + "\\", Item(Sim_ID.Dirt4).game.GameSaveInfo.gamePath);
                    // Removing the game in one run must persist: the next run finds the row
                    // inactive with an empty path.
                    Item(Sim_ID.Dirt4).buttonRemoveGame.onClick.Invoke();
                    Engine.Step(2);
                    Assert.Contains(Item(Sim_ID.Dirt4), Handler().ItemHandlersInactive);
                }
                using (new ProgramRun())
                {
                    Assert.Contains(Item(Sim_ID.Dirt4), Handler().ItemHandlersInactive);
                    Assert.Equal(string.Empty, Item(Sim_ID.Dirt4).game.GameSaveInfo.gamePath);
                }
            }
            finally
            {
                Delete(first);
                Delete(second);
                Delete(Path.Combine(UserData, "Game_Config"));
            }
        }

        /// <summary>
        /// The game's device_defines.xml lacks the program's wheelbases: the row offers the patch,
        /// which adds one entry per wheelbase id, copied from the template entry, after a backup.
        /// </summary>
        [Fact]
        public void TheCodemastersDeviceFileIsPatchedWithTheMissingWheelbases()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gridl-" + Guid.NewGuid().ToString("N"));
            // The file's only entry is the template that the patch copies.
            string file = DeviceFile(folder, "<device id=\"{0001AAAA-0000-0000-0000-504944564944}\" name=\"simucube2_pro\" type=\"wheel\" />");
            try
            {
                using (new ProgramRun())
                {
                    // The path is set directly and the program restarted, so the screen builds the
                    // row from the saved path.
                    Assert.NotNull(GlobalData.SetSimInstallationPath(Sim_ID.GridL, folder));
                }
                using (new ProgramRun())
                {
                    GameSettingItemHandler item = Item(Sim_ID.GridL);
                    Assert.True(item.buttonPatch.gameObject.activeSelf);
                    item.buttonPatch.onClick.Invoke();
                    Engine.Step(2);
                    Assert.Contains("gamePatchSuccessTitle", DialogTexts());
                    // Once patched, the row no longer offers the patch.
                    Assert.False(Item(Sim_ID.GridL).buttonPatch.gameObject.activeSelf);
                }
                string patched = File.ReadAllText(file);
                // The original is kept beside the file with a .bak suffix.
                Assert.True(File.Exists(file + ".bak"));
                // A new entry keeps the id's fixed tail, gets a name starting with the program's
                // maker, and has type="wheel" after it, copied from the template.
                Assert.Contains("-0000-0000-0000-504944564944}\" name=\"Calvelin ", patched);
                Assert.Contains("type=\"wheel\"", patched.Substring(patched.IndexOf("name=\"Calvelin ", StringComparison.Ordinal)));
            }
            finally
            {
                Delete(folder);
                Delete(Path.Combine(UserData, "Game_Config"));
            }
        }

        /// <summary>
        /// A file holding every wheelbase, one under an old name, is renamed at the screen's start
        /// and offers no patch; a file without the template entry offers it, but the patch fails
        /// and adds nothing.
        /// </summary>
        [Fact]
        public void ARenamedWheelbaseIsCorrectedAndAFileWithoutTheTemplateIsNotPatched()
        {
            // Each wheelbase id becomes a GUID-like string: PID then VID as four hex digits each,
            // then a fixed tail; Pid 0x0102 with Vid 0x0304 gives
            // {01020304-0000-0000-0000-504944564944}. Distinct drops ids that several wheelbase
            // types share.
            string[] ids = GlobalDeviceManager.SimSportsDeviceIdsDict.Where(pair => typeof(SimSportsWheelbase).IsAssignableFrom(pair.Key))
                .SelectMany(pair => pair.Value.deviceIds).Select(id => $"{{{id.Pid:X4}{id.Vid:X4}-0000-0000-0000-504944564944}}").Distinct().ToArray();
            string gridL = Path.Combine(Path.GetTempPath(), "gridl-" + Guid.NewGuid().ToString("N"));
            string dirt4 = Path.Combine(Path.GetTempPath(), "dirt4-" + Guid.NewGuid().ToString("N"));
            // Every wheelbase is present but under an old name, so only renaming is needed.
            string gridLFile = DeviceFile(gridL, string.Join("\n", ids.Select(id => $"<device id=\"{id}\" name=\"old name\" />")));
            string dirt4File = DeviceFile(dirt4, "<device id=\"{00010002-0000-0000-0000-504944564944}\" name=\"other\" />");
            try
            {
                using (new ProgramRun())
                {
                    GlobalData.SetSimInstallationPath(Sim_ID.GridL, gridL);
                    GlobalData.SetSimInstallationPath(Sim_ID.Dirt4, dirt4);
                }
                using (new ProgramRun())
                {
                    // The rename happens when the screen starts, so nothing is left to patch.
                    Assert.False(Item(Sim_ID.GridL).buttonPatch.gameObject.activeSelf);
                    Assert.DoesNotContain("old name", File.ReadAllText(gridLFile));
                    Assert.Contains("name=\"Calvelin ", File.ReadAllText(gridLFile));

                    Assert.True(Item(Sim_ID.Dirt4).buttonPatch.gameObject.activeSelf);
                    Item(Sim_ID.Dirt4).buttonPatch.onClick.Invoke();
                    Engine.Step(2);
                    Assert.Contains("gamePatchFailTitle", DialogTexts());
                    // The failed patch writes no new entry.
                    Assert.DoesNotContain("Calvelin", File.ReadAllText(dirt4File));
                }
            }
            finally
            {
                Delete(gridL);
                Delete(dirt4);
                Delete(Path.Combine(UserData, "Game_Config"));
            }
        }

        /// <summary>
        /// Device files the game holds open, so they cannot be written: the one whose wheelbases
        /// only need their new names still offers the patch, and the patch of it and of one that
        /// lacks the wheelbases shows the failure dialog. (Mono empties a file whose opening for
        /// writing then fails on the share mode, so what is left in the files is not checked.)
        /// </summary>
        [Fact]
        public void ADeviceFileThatCannotBeWrittenIsReportedAsNotPatched()
        {
            string[] ids = GlobalDeviceManager.SimSportsDeviceIdsDict.Where(pair => typeof(SimSportsWheelbase).IsAssignableFrom(pair.Key))
                .SelectMany(pair => pair.Value.deviceIds).Select(id => $"{{{id.Pid:X4}{id.Vid:X4}-0000-0000-0000-504944564944}}").Distinct().ToArray();
            string gridL = Path.Combine(Path.GetTempPath(), "gridl-" + Guid.NewGuid().ToString("N"));
            string dirt4 = Path.Combine(Path.GetTempPath(), "dirt4-" + Guid.NewGuid().ToString("N"));
            string gridLFile = DeviceFile(gridL, string.Join("\n", ids.Select(id => $"<device id=\"{id}\" name=\"old name\" />")));
            string dirt4File = DeviceFile(dirt4, "<device id=\"{0001AAAA-0000-0000-0000-504944564944}\" name=\"tm_tx\" />");
            try
            {
                using (new ProgramRun())
                {
                    GlobalData.SetSimInstallationPath(Sim_ID.GridL, gridL);
                    GlobalData.SetSimInstallationPath(Sim_ID.Dirt4, dirt4);
                }
                // Both files are opened for reading with read sharing only, and held open for the
                // whole run, so the program can read them but cannot open them for writing; the
                // start-up rename of the GRID Legends file fails as well, which is why it still
                // offers the patch.
                using (new FileStream(gridLFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (new FileStream(dirt4File, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (new ProgramRun())
                {
                    foreach (Sim_ID id in new[] { Sim_ID.GridL, Sim_ID.Dirt4 })
                    {
                        Assert.True(Item(id).buttonPatch.gameObject.activeSelf);
                        Item(id).buttonPatch.onClick.Invoke();
                        Engine.Step(2);
                    }
                    // One failure dialog per game, counted because dialogs from both patches are
                    // present.
                    Assert.Equal(2, DialogTexts().Count(text => text == "gamePatchFailTitle"));
                    Assert.DoesNotContain("gamePatchSuccessTitle", DialogTexts());
                }
            }
            finally
            {
                Delete(gridL);
                Delete(dirt4);
                Delete(Path.Combine(UserData, "Game_Config"));
            }
        }

        /// <summary>
        /// Creates input/devices/device_defines.xml under the game folder, wrapping the given
        /// entries in a device_list root, and returns its path.
        /// </summary>
        private static string DeviceFile(string gameFolder, string devices)
        {
            string folder = Path.Combine(gameFolder, "input", "devices");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "device_defines.xml");
            File.WriteAllText(file, "<device_list>\n" + devices + "\n</device_list>\n");
            return file;
        }

        /// <summary>
        /// Inactive objects are searched too; Single throws when the name is missing or repeated.
        /// </summary>
        private static GameObject Named(string name) => UnityEngine.Object.FindObjectsOfType<Transform>(true).Single(t => t.name == name).gameObject;

        /// <summary>The screen, opened as a user does: the settings button, then the game-setup menu button.</summary>
        private static GameSettingGameHandler Handler()
        {
            if (UnityEngine.Object.FindObjectOfType<GameSettingGameHandler>() == null)
            {
                Named("LeftButtonSETTINGS").GetComponent<Button>().onClick.Invoke();
                Named("ButtonSettingsGameSetup").GetComponent<Button>().onClick.Invoke();
                Engine.Step(2);
            }
            return UnityEngine.Object.FindObjectOfType<GameSettingGameHandler>();
        }

        /// <summary>
        /// Each game has exactly one row, or Single throws.
        /// </summary>
        private static GameSettingItemHandler Item(Sim_ID id) => Handler().GameSettingItemHandlers.Single(i => i.game.simID == id);

        /// <summary>
        /// Both fields are set before saving; an empty outgoing port leaves forwarding out.
        /// </summary>
        private static void SavePorts(Sim_ID id, string portIn, string portOut)
        {
            GameSettingItemHandler item = Item(id);
            item.inputFieldPortIn.text = portIn;
            item.inputFieldPortOut.text = portOut;
            item.buttonSavePorts.onClick.Invoke();
            Engine.Step(2);
        }

        /// <summary>Presses the row's button and answers the folder dialog it opens with OK.</summary>
        private static void EnterFolder(Button button, string folder)
        {
            button.onClick.Invoke();
            Engine.Step(2);
            // Takes the last dialog under the spawn location that has an input field, which is the
            // folder prompt just opened.
            UIBuilderFrame dialog = Dialogs().Last(frame => frame.GetComponentInChildren<TMP_InputField>(true) != null);
            dialog.GetComponentInChildren<TMP_InputField>(true).text = folder;
            // The OK button is found by its label text.
            dialog.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<ButtonSerializedValues>().buttonText.text == "OK").onClick.Invoke();
            Engine.Step(2);
        }

        private static UIBuilderFrame[] Dialogs()
        {
            // Only frames directly under the spawn location count, so frames nested inside a
            // dialog are not listed twice.
            Transform dialogs = UnityEngine.Object.FindObjectOfType<DialogBoxHandler>().dialogBoxConfirmationSpawnLocation;
            return dialogs.GetComponentsInChildren<UIBuilderFrame>(true).Where(frame => frame.transform.parent == dialogs).ToArray();
        }

        /// <summary>
        /// Texts of inactive children are included, and every dialog still under the spawn location
        /// is read, so a check can match a dialog opened by an earlier step.
        /// </summary>
        private static List<string> DialogTexts() =>
            Dialogs().SelectMany(frame => frame.GetComponentsInChildren<TextMeshProUGUI>(true)).Select(text => text.text).ToList();

        private static T Child<T>(Component parent, string name) where T : Component =>
            parent.GetComponentsInChildren<T>(true).Single(c => c.name == name);

        /// <summary>
        /// Uses the marker's own active flag, independent of its parents.
        /// </summary>
        private static bool Marker(GameSettingItemHandler item, string name) => item.GetComponentsInChildren<Transform>(true).Single(t => t.name == name).gameObject.activeSelf;

        /// <summary>
        /// Deletes recursively and does nothing when the folder is absent.
        /// </summary>
        private static void Delete(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
