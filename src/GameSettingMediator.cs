/*
 * Drives the game settings screen: it waits for GlobalData to initialise, builds one item per
 * supported sim through GameSettingGameHandler, and wires each item's buttons to handlers that
 * call GlobalData for install paths, plugin state, UDP ports and forwarding, then report the
 * outcome in dialogs. Most button handlers end with RebuildGameSettingItems, which re-reads paths,
 * ports and state into the items in a fixed order. Coroutines poll each frame for changed per-game
 * enabled state and for the running sim and connection state. Update mirrors wheelbase status bits
 * into the 360 Hz controls of the Sim_ID.iRace item. For sims in simAndDeviceConfigPathDict it
 * checks, and can patch, an XML device-defines file by copying a template element for each known
 * wheelbase id.
 */
using UnityEngine;
using TMPro;
using QuavaVex.Services;
using System.Collections;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices.Manager;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.Utils;
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using UnityEngine.Localization;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using System;
using System.IO;
using System.Xml.Linq;

public class GameSettingMediator : SingletonMonoBehaviour<GameSettingMediator>
{
    /// <summary>
    /// Owns the list of games and their item handlers; every handler in this class reaches the UI
    /// items through it.
    /// </summary>
    [SerializeField] 
    private GameSettingGameHandler gameHandler;
    [SerializeField]
    private TextMeshProUGUI gameDetectedText;
    [SerializeField]
    private List<TextMeshProUGUI> gameDetectedWheelInfoText = new List<TextMeshProUGUI>();
    [SerializeField]
    private LocalizedString gameDetectedlocalizedStr;
    [SerializeField]
    private LocalizedString gameDetectedStatuslocalizedStr;
    [SerializeField]
    private LocalizedString gameDetectedWheelInfo;
    [SerializeField]
    private LocalizedString gameNotDetectedWheelInfo;
    [SerializeField]
    private LocalizedString gameErrorTitleInput;
    [SerializeField]
    private LocalizedString gameErrorTitleOutput;
    [SerializeField]
    private LocalizedString gameSuccessTitleInputOutput;
    [SerializeField] 
    private LocalizedString gamePluginInstallSuccessTitle;
    [SerializeField] 
    private LocalizedString gamePluginInstallFailTitle;
    [SerializeField] 
    private LocalizedString gamePluginUninstallSuccessTitle;
    [SerializeField] 
    private LocalizedString gamePluginUninstallFailTitle;
    [SerializeField] 
    private LocalizedString gamePortGuideText;
    [SerializeField] 
    private LocalizedString gameGuideOkButtonText;
    [SerializeField] 
    private LocalizedString gameGuideCancelButtonText;
    [SerializeField]
    private LocalizedString gamePatchSuccessTitle;
    [SerializeField]
    private LocalizedString gamePatchSuccessText;
    [SerializeField]
    private LocalizedString gamePatchFailTitle;
    [SerializeField]
    private LocalizedString gamePatchFailText;
    [SerializeField]
    private LocalizedString gameFolderChangeSuccessTitle;
    [SerializeField]
    private LocalizedString gameFolderChangeSuccessText;
    [SerializeField]
    private LocalizedString gameFolderChangeFailTitle;
    [SerializeField]
    private LocalizedString gameFolderChangeFailText;
    /// <summary>
    /// These localizers turn a result enum value into display text for the dialogs and the
    /// detected-sim status line.
    /// </summary>
    [SerializeField]
    private EnumLocalizer<is_enabled> pluginResultLocalizer;
    [SerializeField]
    private EnumLocalizer<is_enabled> pluginUninstallResultLocalizer;
    [SerializeField]
    private EnumLocalizer<PortResult> portResultLocalizer;
    [SerializeField]
    private EnumLocalizer<ConnectionState> connectionStateLocalizer;
    /// <summary>
    /// Re-entrancy guard for UpdateItemHandlerInfoState, which runs both from the per-frame
    /// coroutine and from each rebuild.
    /// </summary>
    private bool updatingInfoState = false;
    /// <summary>
    /// Holds the last status bits read from the wheelbase: state is the compatible bit and
    /// activeState the active bit, and id selects which item shows them.
    /// </summary>
    private ThreeSixtyHzState iRacing360HzState = new ThreeSixtyHzState();
    /// <summary>
    /// Starts at the enum's default value and is compared with GlobalData.ConnectionInfo to decide
    /// whether the status text must be rebuilt.
    /// </summary>
    private ConnectionState lastConnectionState;
    /// <summary>
    /// Maps each formatted device id string to its prefixed device name; it is filled once in Start
    /// and is the reference set every device-defines check compares the file against.
    /// </summary>
    private Dictionary<string, string> codemastersDeviceIdsAndNames = new Dictionary<string, string>();
    /// <summary>
    /// Written only by GetCurrentDetectedSim: true while GlobalData reports a sim other than
    /// Sim_ID.None.
    /// </summary>
    public static bool simIsRunning = false;

    /// <summary>
    /// Sims whose device-defines file can be patched. Each path is relative to the sim's install
    /// folder and is appended to it as is. The second argument is the name attribute of the
    /// existing element that is copied as a template for missing devices. RebuildGameSettingItems
    /// uses the keys to set isFFBPatchGame.
    /// </summary>
    private Dictionary<Sim_ID, CodemastersDeviceConfig> simAndDeviceConfigPathDict = new Dictionary<Sim_ID, CodemastersDeviceConfig>
    {
        {
            Sim_ID.DR2,
            new CodemastersDeviceConfig("input\\devices\\device_defines.xml", "simucube2_pro")
        },
        {
            Sim_ID.GRID19,
            new CodemastersDeviceConfig("input\\devices\\device_defines.xml", "simucube2_pro")
        },
        {
            Sim_ID.GridL,
            new CodemastersDeviceConfig("input\\devices\\device_defines.xml", "simucube2_pro")
        },
        {
            Sim_ID.Dirt4,
            new CodemastersDeviceConfig("input\\devices\\device_defines.xml", "tm_tx")
        },
        {
            Sim_ID.WRC,
            new CodemastersDeviceConfig("WRC\\Content\\input\\Windows\\devices\\device_defines.xml", "simucube2_pro")
        }
    };

    void Start()
    {
        // Only logged here: the coroutine below waits for initialisation without blocking the
        // frame.
        if (!GlobalData.IsInitialized())
        {
            ErrorInformer.AddMessage("Global Data not initialized!!");
        }

        // Registered here once rather than in RebuildGameSettingItems, so it is not attached again
        // on each rebuild.
        gameHandler.AddGameSavePortButtonActions(SaveGamePorts);
        // Must run before the coroutine below, because the rebuild it triggers checks
        // device-defines files against codemastersDeviceIdsAndNames; an empty map would make every
        // file look complete.
        GenerateCodemastersDeviceIdStrings();

        // StartCoroutine runs the body at once up to its first yield, so when GlobalData is
        // already initialised the whole screen is built before the next line runs.
        StartCoroutine(InitAfterGlobalDataIsReady());

        iRacing360HzState.id = Sim_ID.iRace;
        iRacing360HzState.activeState = false;
    }

    void Update()
    {
        // Runs every frame, so the 360 Hz controls follow the wheelbase status bits without any
        // event from the device side.
        Update360hzWheelbaseState();
    }

    private void Update360hzWheelbaseState()
    {
        // With no current wheelbase nothing is read, and the item keeps whatever state it showed
        // last.
        SimSportsWheelbase wheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
        if (wheelbase != null)
        {
            iRacing360HzState.state = wheelbase[WheelbaseValravoStatusBits2.COMPATIBLE_360].Status;
            iRacing360HzState.activeState = wheelbase[WheelbaseValravoStatusBits2.ACTIVE_360].Status;
            // The stored state is passed on each frame; HandleNew360HzStateInUI writes the setting
            // only when the button disagrees with it.
            HandleNew360HzStateInUI(iRacing360HzState, wheelbase);
        }
    }

    private IEnumerator InitAfterGlobalDataIsReady()
    {
        // Polls once per frame until initialised, because every step below reads paths, ports and
        // states from GlobalData.
        while(!GlobalData.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }
        // Builds the items first, so both coroutines started below find a populated
        // GameSettingItemHandlers list.
        RebuildGameSettingItems();
        StartCoroutine(GetCurrentDetectedSim());
        StartCoroutine(UpdateInformationIconsPeriodically());
        // On wheelbase connect or disconnect only the availability flag of the Sim_ID.iRace item
        // changes; while a wheelbase is present, Update then sets it each frame from the
        // supported-feature flag.
        SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.AddNewWheelbaseAction(() =>
        {
            Update360HzState(true);
        });
        SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.AddRemoveWheelbaseAction(() =>
        {
            Update360HzState(false);
        });
    }

    private IEnumerator UpdateInformationIconsPeriodically()
    {
        // Runs until the object is destroyed; each pass costs a loop over the handlers, but only
        // those flagged enabledStateChanged do any work.
        while(true)
        {
            if (!updatingInfoState)
            {
                UpdateItemHandlerInfoState();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    private void DetectAndCheckGamePaths()
    {
        // Refreshes each game's stored path from GlobalData before its visibility is decided, so
        // later path checks use the current folder.
        foreach (GameSettingGame game in gameHandler.games)
        {
            game.GameSaveInfo.gamePath = GlobalData.GetSimInstallationPath(game.simID);
            // A game counts as present when it is installed or the user chose to always show it;
            // for example, a removed game with show-always false and no install becomes
            // GameNotDetected.
            bool state = GlobalData.IsInstalled(game.simID) ||
                         GlobalData.GetShowAlways(game.simID);
            SetGameState(game, state);
        }

        // Sorting fills ItemHandlersActive and ItemHandlersInactive, which
        // UpdateItemHandlerInfoState and SetupGameItemMissingDeviceDefineButtons read later in the
        // same rebuild.
        gameHandler.SortActiveAndInactiveItemHandlers();
    }

    private void RebuildGameSettingItems()
    {
        // Re-initialises the handler list, so every per-item value below must be recomputed on
        // each rebuild.
        gameHandler.Init();
        foreach (GameSettingItemHandler gameSettingItemHandler in gameHandler.GameSettingItemHandlers)
        {
            gameSettingItemHandler.isFFBPatchGame = simAndDeviceConfigPathDict.Keys.Contains(gameSettingItemHandler.game.simID);
        }

        // The order matters: paths set each item's type first, GetGamePortsCurrentAll checks that
        // type, the info pass then reads the sorted active and inactive lists, and the patch
        // buttons need current paths and the active list.
        DetectAndCheckGamePaths();
        GetGamePortsCurrentAll();
        // The rebuild calls the info pass directly; it still skips handlers whose
        // enabledStateChanged flag is not set.
        UpdateItemHandlerInfoState(true);
        SetupGameItemMissingDeviceDefineButtons();

        gameHandler.AddGameInstallPluginButtonActions(GamePluginInstall);
        gameHandler.AddGameUninstallPluginButtonActions(GamePluginUninstall);
        gameHandler.AddGamePathUpdateActions(GamePathChange);
        gameHandler.AddGameAddButtonAction(GameAdd);
        gameHandler.AddGameRemoveButtonAction(GameRemove);
        gameHandler.AddGamePatchButtonAction(GamePatch);
        gameHandler.Add360HzButtonAction(OnClick360Hz);
        gameHandler.AddGameDriveSetupEnableAction(SetGameDriveModeEnabled);
        gameHandler.AddGameDriveSetupDisableAction(SetGameDriveModeDisabled);
        gameHandler.AddGameDriveSetupCSVDeleteAction(SetGameDriveCSVAutoDeleteMode);
        // Called last, after every item has its type and path, with the patchable-sim map so each
        // item can decide which of its add and remove buttons to show.
        gameHandler.UpdateItemHandlerAddAndRemoveButtonStates(simAndDeviceConfigPathDict);
    }

    private void SetGameState(GameSettingGame game, bool state)
    {
        // Every handler with a matching simID is updated, not only the first.
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            if (itemHandler.game.simID == game.simID)
            {
                if (state)
                {
                    // A detected game shows the setup type from its own definition; otherwise the
                    // item drops to the not-detected layout.
                    itemHandler.SetGameSettingType(game.gameSettingType);
                }
                else
                {
                    itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
                }
            }
        }
    }

    private void GamePathChange(GameSettingItemHandler itemHandler)
    {
        // Folder confirmation dialogs are shown only for plugin games and patchable games, the two
        // kinds that need files inside the folder; for others the path is stored and the items are
        // rebuilt silently.
        bool checkPath = itemHandler.game.gameSettingType == GameSettingType.PluginSetup || itemHandler.isFFBPatchGame;
        // GlobalData returns the path it stored. If it returns an empty string, or a path other
        // than the one entered, the change counts as failed; for example, entering a folder and
        // getting "" back gives the fail dialog.
        string newPath = GlobalData.SetSimInstallationPath(itemHandler.game.simID,
            itemHandler.game.GameSaveInfo.gamePath);
        if (((String.IsNullOrEmpty(newPath) || newPath != itemHandler.game.GameSaveInfo.gamePath) && checkPath))
        {
            DialogBoxHandler.SpawnConfirmationDialog(gameFolderChangeFailTitle.GetLocalizedString(), gameFolderChangeFailText.GetLocalizedString(), "Ok", null, DialogBoxQueuePriority.Default);
        } else if (checkPath)
        {
            DialogBoxHandler.SpawnConfirmationDialog(gameFolderChangeSuccessTitle.GetLocalizedString(), gameFolderChangeSuccessText.GetLocalizedString(), "Ok", null, DialogBoxQueuePriority.Default);
        }
        
        // Rebuilt whatever the outcome, so the item shows the path GlobalData actually holds.
        RebuildGameSettingItems();
    }

    private void GameAdd(GameSettingItemHandler itemHandler)
    {
        // The rebuild follows at once so the item picks up whatever path and show-always state the
        // dialog leaves in GlobalData.
        itemHandler.SetupGamePathDialog();
        RebuildGameSettingItems();
    }

    private void GameRemove(GameSettingItemHandler itemHandler)
    {
        Sim_ID id = itemHandler.game.simID;
        // Clearing show-always and the stored path makes DetectAndCheckGamePaths mark the game not
        // detected on the rebuild, unless GlobalData.IsInstalled still reports it.
        GlobalData.SetShowAlways(id, false);
        GlobalData.RemoveSimInstallationPath(id);

        RebuildGameSettingItems();
    }

    private void GamePatch(GameSettingItemHandler itemHandler)
    {
        // Only refreshes the items; the file patch itself is done by the action that
        // SetupGameItemMissingDeviceDefineButtons attaches to each patchable item.
        RebuildGameSettingItems();
    }

    private void OnClick360Hz(bool state)
    {
        // Only forwards the request; the button's shown state comes back through the status bits
        // that Update reads on the following frames.
        WheelbaseDataMediator.Set360HzStateInWheelbase(state);
    }

    private void Update360HzState(bool state)
    {
        // Looks up the item by Sim_ID.iRace on each call, because rebuilds can replace the handler
        // objects.
        GameSettingItemHandler iRacing360HzItemHandler = gameHandler.GameSettingItemHandlers.First(x => x.game.simID == Sim_ID.iRace);
        if (iRacing360HzItemHandler != null)
        {
            iRacing360HzItemHandler.Set360HzAvailableState(state);
        }
    }

    private void HandleNew360HzStateInUI(ThreeSixtyHzState state, SimSportsWheelbase wheelbase)
    {
        // Looks the item up through the singleton instance and by state.id.
        GameSettingItemHandler iRacing360HzItemHandler = SingletonMonoBehaviour<GameSettingMediator>.Instance.gameHandler.GameSettingItemHandlers.First(x => x.game.simID == state.id);
        if (iRacing360HzItemHandler == null)
        {
            ErrorInformer.AddErrorWithTrace("Could not find game setting handler for " + state.id, null);
            return;
        }

        // Compares with the button first, so the setting is written and the button changed once
        // per transition of the compatible bit rather than on every frame.
        if (state.state != iRacing360HzItemHandler.button360Hz.GetButtonState())
        {
            iRacing360HzItemHandler.Set360ButtonState(state.state, true);
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.iRacing360Hz, state.state);
        }

        // Whether the wheelbase supports the feature decides two things: whether the active flag
        // is shown at all, and whether the 360 Hz controls are marked available.
        bool activeState = wheelbase.SupportedFeatures[WheelbaseFeatureType.iRacing360Hz];

        if (activeState)
        {
            iRacing360HzItemHandler.Set360ActiveState(state.activeState);
        }

        // The group follows the compatible bit and the controls follow feature support; for
        // example, a wheelbase that supports the feature but reports it incompatible shows the
        // controls available inside an unavailable group.
        iRacing360HzItemHandler.Set360HzGroupAvailableState(state.state);
        iRacing360HzItemHandler.Set360HzAvailableState(activeState);
    }

    private void GamePluginInstall(GameSettingItemHandler itemHandler)
    {
        ErrorInformer.AddMessage("Installing plugin for " + itemHandler.game.gameName);
        // Only the isEnabled part of the GlobalData result is used; both Enabled and Info count as
        // a successful install below.
        is_enabled result = GlobalData.SetEnabledState(itemHandler.game.simID, true).isEnabled;

        if (itemHandler.game.guideOnPluginInstall)
        {
            if (result == is_enabled.Enabled || result == is_enabled.Info)
            {
                // On success for guided games the dialog always shows the Info text, whatever the
                // result, and its OK button opens the game's guide link.
                DialogBoxHandler.SpawnUserAskDialog(gamePluginInstallSuccessTitle, pluginResultLocalizer.GetLocalizedString(is_enabled.Info),
                    gameGuideOkButtonText, gameGuideCancelButtonText, () =>
                    {
                        Application.OpenURL(itemHandler.game.gameGuidePath);
                    },
                    null, null, true, DialogBoxQueuePriority.Default);
                // PluginInstalled mirrors the result on every path, so the item's buttons follow
                // what GlobalData reported rather than what was requested.
                itemHandler.PluginInstalled = true;
            }
            else
            {
                DialogBoxHandler.SpawnConfirmationDialog(gamePluginInstallFailTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(result), "Ok", null, DialogBoxQueuePriority.Default);
                itemHandler.PluginInstalled = false;
            }
        }
        else
        {
            if (result == is_enabled.Enabled || result == is_enabled.Info)
            {
                DialogBoxHandler.SpawnConfirmationDialog(gamePluginInstallSuccessTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(result), "Ok", null, DialogBoxQueuePriority.Default);
                itemHandler.PluginInstalled = true;
            }
            else
            {
                DialogBoxHandler.SpawnConfirmationDialog(gamePluginInstallFailTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(result), "Ok", null, DialogBoxQueuePriority.Default);
                itemHandler.PluginInstalled = false;
            }
        }
        // Logged after the dialog is queued, whatever the outcome.
        ErrorInformer.AddMessage("Plugin enabling " + itemHandler.game.gameName + " Result: " + result.ToString());
    }

    private void GamePluginUninstall(GameSettingItemHandler itemHandler)
    {
        ErrorInformer.AddMessage("Uninstalling plugin for " + itemHandler.game.gameName);
        // Unlike install, only Disabled counts as success; Info or any other result leaves the
        // item marked installed.
        is_enabled result = GlobalData.SetEnabledState(itemHandler.game.simID, false).isEnabled;
        if (result == is_enabled.Disabled)
        {
            DialogBoxHandler.SpawnConfirmationDialog(gamePluginUninstallSuccessTitle.GetLocalizedString(), pluginUninstallResultLocalizer.GetLocalizedStringToString(result), "Ok", null, DialogBoxQueuePriority.Default);
            itemHandler.PluginInstalled = false;
        }
        else
        {
            DialogBoxHandler.SpawnConfirmationDialog(gamePluginUninstallFailTitle.GetLocalizedString(), pluginUninstallResultLocalizer.GetLocalizedStringToString(result), "Ok", null, DialogBoxQueuePriority.Default);
            itemHandler.PluginInstalled = true;
        }
    }

    private void SaveGamePorts(GameSettingItemHandler itemHandler)
    {
        // Both results start as UnknownError, so a step that is skipped shows as an error in the
        // dialog unless a branch below sets it.
        PortResult resultIP = PortResult.UnknownError;
        PortResult resultOP = PortResult.UnknownError;
        
        // The receive port is changed only when the field holds a port above zero and the sim has
        // UDP info; otherwise resultIP stays UnknownError and the input error dialog is shown.
        int inputPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortIn.text);
        if (inputPort > 0 && GlobalData.GetUDPinfo(itemHandler.game.simID) != null)
        {
            if (itemHandler.game.simID == Sim_ID.KartK)
            {
                //A little hotfix to avoid a restart of Game when ports are changes after boot.
                GlobalData.SetEnabledState(itemHandler.game.simID, false);
            }
            resultIP = GlobalData.SetUDPReceivePort(itemHandler.game.simID, inputPort);
            
            //Just reiterate to start sim after port change.
            var enabledStateTemp = GlobalData.SetEnabledState(itemHandler.game.simID, true).isEnabled;
        }

        // Every existing forward for the sim is removed before at most one new one is added, so
        // this screen keeps a single forward per sim; GetGamePortsCurrent shows only the first
        // entry.
        int outputPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortOut.text);
        List<UDPForwarding> forwardingList = GlobalData.GetUDPForwardingList(itemHandler.game.simID);
        foreach (UDPForwarding forwarding in forwardingList)
        {
            GlobalData.RemoveUDPForwarding(itemHandler.game.simID, forwarding);
        }
        // A port of zero or less counts as a request for no forwarding, and success is reported
        // after the removal above.
        if (outputPort > 0)
        {
            UDPInfo info = GlobalData.GetUDPinfo(itemHandler.game.simID);
            if (info != null)
            {
                UDPForwarding forwarding = new UDPForwarding();
                forwarding.port = outputPort;
                // Forwards always target the local machine, in the same data format the sim's UDP
                // info receives.
                forwarding.IP_Str = "127.0.0.1";
                forwarding.active = true;
                forwarding.format = info.receiveDataFormat;
                // With a valid output port but no UDP info, resultOP stays UnknownError.
                resultOP = GlobalData.AddUDPForwarding(itemHandler.game.simID, forwarding).result;
            }
        }
        else
        {
            resultOP = PortResult.Success;
        }
        SpawnResultDialog(resultIP, resultOP, itemHandler.game);
        // Re-reads the ports from GlobalData so the fields show the stored values, not the text
        // the user typed.
        GetGamePortsCurrent(itemHandler);
    }
    

    private void SpawnResultDialog(PortResult inputResult, PortResult forwardResult, GameSettingGame game)
    {
        // The input result is checked first, so when both steps failed only the input error is
        // shown.
        if (inputResult == PortResult.Success || inputResult == PortResult.AlreadySet)
        {
            if (forwardResult == PortResult.Success || forwardResult == PortResult.AlreadySet)
            {
                // The guide dialog replaces the plain success message only for games that open a
                // guide on plugin install and do not override the guide state.
                if (game.guideOnPluginInstall && !game.overrideGuideState)
                {
                    DialogBoxHandler.SpawnUserAskDialog(gameSuccessTitleInputOutput, gamePortGuideText, gameGuideOkButtonText, gameGuideCancelButtonText, () =>
                    {
                        Application.OpenURL(game.gameGuidePath);
                    }, null, null, true, DialogBoxQueuePriority.Default);
                }
                else
                {
                    // On success the plain dialog shows the input result text, so AlreadySet and
                    // Success read differently.
                    DialogBoxHandler.SpawnConfirmationDialog(gameSuccessTitleInputOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult), "Ok", null, DialogBoxQueuePriority.Default);
                }
            }
            else
            {
                DialogBoxHandler.SpawnConfirmationDialog(gameErrorTitleOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(forwardResult), "Ok", null, DialogBoxQueuePriority.Default);
            }
        }
        else
        {
            DialogBoxHandler.SpawnConfirmationDialog(gameErrorTitleInput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult), "Ok", null, DialogBoxQueuePriority.Default);
        }
    }

    /// <summary>
    /// Static lookup through the singleton: a linear search over the games, returning an empty
    /// string when no game has the id; it needs the instance to exist.
    /// </summary>
    public static string GetGameNameFromID(Sim_ID id)
    {
        foreach (GameSettingGame gameSettingGame in SingletonMonoBehaviour<GameSettingMediator>.Instance.gameHandler.games)
        {
            if (gameSettingGame.simID == id)
            {
                return gameSettingGame.gameName;
            }
        }

        return string.Empty;
    }

    private void GetGamePortsCurrent(GameSettingItemHandler itemHandler)
    {
        UDPInfo info = GlobalData.GetUDPinfo(itemHandler.game.simID);
        // Without UDP info a PortSetup game cannot show its ports, so the item is downgraded to
        // not detected; other setup types are left as they are.
        if (info == null)
        {
            if (itemHandler.game.gameSettingType == GameSettingType.PortSetup)
            {
                ErrorInformer.AddMessage("No UDP info found for " + itemHandler.game.gameName);
                itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
            }
            return;
        }
        itemHandler.SetUDPInPortInUI(info.UDP_Port);
        List<UDPForwarding> forwarding = GlobalData.GetUDPForwardingList(itemHandler.game.simID);
        // Only the first forward is shown; -1 is passed when the sim has none.
        if (forwarding.Count > 0)
        {
            itemHandler.SetUDPOutPortsInUI(forwarding[0].port);
        }
        else
        {
            itemHandler.SetUDPOutPortsInUI(-1);
        }
    }

    private void GetGamePortsCurrentAll()
    {
        // Runs during every rebuild after the types are set, so a PortSetup game without UDP info
        // ends the rebuild as not detected.
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            GetGamePortsCurrent(itemHandler);
        }
    }
    

    private void SetGameDriveModeEnabled(GameSettingItemHandler itemHandler)
    {
        // The buttons are swapped before the GlobalData call and its result is ignored, so the
        // buttons show the requested state even when enabling does not succeed.
        itemHandler.buttonDriveSetupEnable.gameObject.SetActive(false);
        itemHandler.buttonDriveSetupDisable.gameObject.SetActive(true);
        GlobalData.SetEnabledState(itemHandler.game.simID, true);

    }

    private void SetGameDriveModeDisabled(GameSettingItemHandler itemHandler)
    {
        itemHandler.buttonDriveSetupEnable.gameObject.SetActive(true);
        itemHandler.buttonDriveSetupDisable.gameObject.SetActive(false);
        GlobalData.SetEnabledState(itemHandler.game.simID, false);
    }

    private void SetGameDriveCSVAutoDeleteMode(GameSettingItemHandler itemHandler, bool state)
    {
        // The toggle shows the state GlobalData returns, not the state requested: asking to enable
        // and getting Disabled turns it back off.
        is_enabled result = GlobalData.SetAutoDeleteState(itemHandler.game.simID, state);
        if (result == is_enabled.Enabled)
        {
            itemHandler.toggleButtonDeleteCSV.SetButtonState(true, true);
        }
        else if (result == is_enabled.Disabled || result == is_enabled.NotAvailable || result == is_enabled.Unknown)
        {
            itemHandler.toggleButtonDeleteCSV.SetButtonState(false, true);
        }
    }

    //This code is run periodically to update the drive and information slides
    private void UpdateItemHandlerInfoState(bool forceUpdate = false)
    {
        // Guards against a second run while one is in progress; the flag is cleared at the end.
        if (updatingInfoState)
        {
            return;
        }

        updatingInfoState = true;
        
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            // Only handlers whose enabled state was flagged as changed are refreshed, and the flag
            // is cleared first so each change is handled once.
            if (itemHandler.enabledStateChanged)
            {
                itemHandler.enabledStateChanged = false;
                GlobalData.ExtradataInfo info = GlobalData.GetEnabledState(itemHandler.game.simID);
                is_enabled result = info.isEnabled;
                StateReason stateReason = info.enabledStateReason;

                // All five indicators are cleared before the type check, so inactive handlers,
                // which are skipped next, stay blank.
                itemHandler.SetCheckGrayState(false);
                itemHandler.SetInfoState(false);
                itemHandler.SetUnknownState(false);
                itemHandler.SetCheckState(false);
                itemHandler.SetWarningState(false);

                if (gameHandler.ItemHandlersInactive.Contains(itemHandler))
                {
                    continue;
                }

                // The meaning of each result depends on the setup type. For example, a PortSetup
                // game with Info and ConfigNotFound shows a gray check, the info mark and a
                // warning, while a NoSetup game with Info shows a plain check.
                switch (itemHandler.game.gameSettingType)
                {
                    case GameSettingType.NoSetup:
                        if (result == is_enabled.Enabled || result == is_enabled.Info)
                        {
                            itemHandler.SetCheckState(true);
                        }

                        break;

                    case GameSettingType.PortSetup:
                        if (result == is_enabled.Enabled)
                        {
                            itemHandler.SetCheckState(true);
                        }
                        else if (result == is_enabled.Info)
                        {
                            itemHandler.SetCheckGrayState(true);
                            itemHandler.SetInfoState(true);
                        }

                        // The warning depends only on the reason, so it can appear next to any
                        // check state.
                        itemHandler.SetWarningState(stateReason == StateReason.ConfigNotFound);

                        break;
                    case GameSettingType.PluginSetup:
                        if (result == is_enabled.Enabled)
                        {
                            itemHandler.SetCheckState(true);
                            // For guided plugin games the info mark appears next to a normal
                            // check, pointing to the guide.
                            if (itemHandler.game.guideOnPluginInstall)
                            {
                                itemHandler.SetInfoState(true);
                            }
                        }
                        else if (result == is_enabled.Info)
                        {
                            itemHandler.SetCheckGrayState(true);
                            itemHandler.SetInfoState(true);
                        }

                        break;
                    case GameSettingType.ManualSetup:
                        if (result == is_enabled.Enabled || result == is_enabled.Info)
                        {
                            itemHandler.SetCheckGrayState(true);
                            itemHandler.SetInfoState(true);
                        }

                        break;
                    case GameSettingType.iRace360Setup:
                        if (result == is_enabled.Enabled || result == is_enabled.Info)
                        {
                            itemHandler.SetCheckState(true);
                        }

                        break;
                }

                // Unknown gets its own mark for every detected game, and guided games also get the
                // info mark.
                if (result == is_enabled.Unknown && itemHandler.game.gameSettingType != GameSettingType.GameNotDetected)
                {
                    itemHandler.SetUnknownState(true);
                    if (itemHandler.game.guideOnPluginInstall)
                    {
                        itemHandler.SetInfoState(true);
                    }
                }

                // An override forces the info mark on after every other rule has been applied.
                if (itemHandler.game.overrideGuideState)
                {
                    itemHandler.SetInfoState(true);
                }
            }
        }

        updatingInfoState = false;
    }

    /// <summary>
    /// Starts at Sim_ID.Max so the first comparison in GetCurrentDetectedSim sees a change unless
    /// GlobalData reports Max itself.
    /// </summary>
    private Sim_ID lastSimRunning = Sim_ID.Max;

    private IEnumerator GetCurrentDetectedSim()
    {
        while (true)
        {
            // Text is rebuilt only when the running sim or the connection state differs from the
            // last values seen; otherwise the loop just waits a frame.
            bool changed = (lastSimRunning != GlobalData.SimRunning || GlobalData.ConnectionInfo != lastConnectionState);
            if (!changed)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                if (GlobalData.SimRunning != Sim_ID.None)
                {
                    string currentSimDetected;
                    // The test sim gets a literal name; every other sim's display name comes from
                    // the GlobalData dictionary.
                    if (GlobalData.SimRunning == Sim_ID.Test)
                    {
                        currentSimDetected = "Test";
                    }
                    else
                    {
                        currentSimDetected = GlobalData.GetSimDisplayNamesDictionary()[GlobalData.SimRunning];
                    }

                    // Builds "<sim name> <detected text> | <status text> <connection state>" from
                    // the localized pieces.
                    string simStatus =
                        $"{currentSimDetected} {gameDetectedlocalizedStr.GetLocalizedString()} | " +
                        $"{gameDetectedStatuslocalizedStr.GetLocalizedString()} {connectionStateLocalizer.GetLocalizedStringToString(GlobalData.ConnectionInfo)}";
                    gameDetectedText.text = simStatus;
                    foreach (TextMeshProUGUI textMeshProUGUI in gameDetectedWheelInfoText)
                    {
                        textMeshProUGUI.text = gameDetectedWheelInfo.GetLocalizedString();
                    }
                    simIsRunning = true;
                }
                else
                {
                    gameDetectedText.text = string.Empty;
                    foreach (TextMeshProUGUI textMeshProUGUI in gameDetectedWheelInfoText)
                    {
                        textMeshProUGUI.text = gameNotDetectedWheelInfo.GetLocalizedString();
                    }
                    simIsRunning = false;
                }

                // Stored after the UI is updated, so the next frame sees no change until
                // GlobalData reports new values.
                lastSimRunning = GlobalData.SimRunning;
                lastConnectionState = GlobalData.ConnectionInfo;
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private void GenerateCodemastersDeviceIdStrings()
    {
        // Limits the device list to types that implement SimSportsWheelbase.
        List<Type> wheelbaseTypes = TypeUtil.GetImplementationsOf<SimSportsWheelbase>().ToList();

        var deviceIdAndGamepadCollectionsList = GlobalDeviceManager.SimSportsDeviceIdsDict
            .Where(keyValuePair => wheelbaseTypes.Contains(keyValuePair.Key))
            .Select(keyValuePair => keyValuePair.Value);

        // Multiple device ids can result in the same device - i.e PRO vs PRO2
        foreach (var deviceIdAndGamepadCollections in deviceIdAndGamepadCollectionsList)
        {
            foreach (var pidVidHolder in deviceIdAndGamepadCollections.deviceIds)
            {
                // Each pid and vid is written as four upper-case hex digits inside a fixed brace
                // pattern, the doubled braces giving literal braces. For example, pid 0x1234 and
                // vid 0xABCD give "{1234ABCD-0000-0000-0000-504944564944}", and pid 0x12 pads to
                // "0012".
                string codemastersDeviceIdString = string.Format("{{{0:X4}{1:X4}-0000-0000-0000-504944564944}}", pidVidHolder.Pid, pidVidHolder.Vid);
                // Dictionary.Add throws when the same id string comes up twice, so each pid and
                // vid pair may appear only once across all wheelbase entries; names may repeat.
                codemastersDeviceIdsAndNames.Add(codemastersDeviceIdString, FormatDeviceNameForDeviceDefines(deviceIdAndGamepadCollections.deviceName));
            }
        }
    }

    private void CheckCodemastersGamesForMissingDeviceDefines(Sim_ID simID)
    {
        foreach (GameSettingGame game in gameHandler.games)
        {
            if (simAndDeviceConfigPathDict.Keys.Contains(simID))
            {
                CheckForMissingDevicesForCodemastersSim(simID, 
                    simAndDeviceConfigPathDict[simID], 
                    game.GameSaveInfo.gamePath, 
                    true, 
                    true);
            }
        }
    }

    private void SetupGameItemMissingDeviceDefineButtons()
    {
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            // Every item starts hidden; only active patchable items with missing devices get the
            // button back.
            itemHandler.SetPatchState(false);
            Sim_ID simID = itemHandler.game.simID;

            if (simAndDeviceConfigPathDict.ContainsKey(simID))
            {
                bool patchable = simAndDeviceConfigPathDict.ContainsKey(simID);
                // This is a check-only run with addMissingDevices false, but adjustNamesIfChanged
                // is true, so building the screen can still rename entries and create the backup
                // file.
                bool missingdevice = CheckForMissingDevicesForCodemastersSim(simID,
                    simAndDeviceConfigPathDict[simID],
                    itemHandler.game.GameSaveInfo.gamePath,
                    false, 
                    true);

                if (patchable && missingdevice)
                {
                    // The button is shown only for active items, but the patch action is attached
                    // to every patchable item with missing devices.
                    if (gameHandler.ItemHandlersActive.Contains(itemHandler))
                    {
                        itemHandler.SetPatchState(true);
                    }

                    itemHandler.AddGamePatchAction(() =>
                    {
                        // Here devices are added; a true result means something is still missing
                        // or the file could not be written, so the fail dialog is shown.
                        if (CheckForMissingDevicesForCodemastersSim(simID,
                                simAndDeviceConfigPathDict[simID],
                                itemHandler.game.GameSaveInfo.gamePath, 
                                true, 
                                true))
                        {
                            DialogBoxHandler.SpawnConfirmationDialog(gamePatchFailTitle.GetLocalizedString(),
                                gamePatchFailText.GetLocalizedString(), "Ok", null, DialogBoxQueuePriority.Default);
                        }
                        else
                        {
                            DialogBoxHandler.SpawnConfirmationDialog(gamePatchSuccessTitle.GetLocalizedString(),
                                gamePatchSuccessText.GetLocalizedString(), "Ok", null, DialogBoxQueuePriority.Default);
                        }
                        // Rebuilding re-runs the check, which hides the patch button once nothing
                        // is missing.
                        RebuildGameSettingItems();
                    
                    });
                }
            }
        }
    }

    /// <summary>
    /// Returns true when devices are still missing or the file could not be read, backed up,
    /// parsed or saved, and false when every known id is present or has just been added. With
    /// addMissingDevices false nothing is added, but a rename can still be saved when
    /// adjustNamesIfChanged is true.
    /// </summary>
    private bool CheckForMissingDevicesForCodemastersSim(Sim_ID simID,
        CodemastersDeviceConfig deviceConfig, string installPath, bool addMissingDevices = false, bool adjustNamesIfChanged = false)
    {
        // Plain concatenation with no separator, so the install path must end with one; for
        // example "D:\\Sim\\" plus "input\\devices\\device_defines.xml".
        string defineFilePath = installPath + deviceConfig.pathToDeviceDefines;
        
        // A missing file is reported like missing devices, so the patch button can appear for a
        // game whose folder lacks the file.
        if (!File.Exists(defineFilePath))
        {
            return true;
        }

        // A backup is made only when the file may be written, and an existing ".bak" is never
        // overwritten, so it keeps the first copy taken.
        if (!File.Exists(defineFilePath + ".bak") && (addMissingDevices | adjustNamesIfChanged))
        {
            try
            {
                File.Copy(defineFilePath, defineFilePath + ".bak");
            }
            catch (Exception bakException)
            {
                ErrorInformer.AddErrorMessage("Failed to take backup of device defines.");
                ErrorInformer.AddException(bakException);
                return true;
            }
        }

        Exception streamReaderException;

        using TextReader xmlStreamReader = StreamReaderWrapper.GetStreamReader(File.OpenText, defineFilePath, out streamReaderException);
        if (streamReaderException != null)
        {
            return true;
        }
            
        XDocument deviceDefinesDoc;
        try
        {
            deviceDefinesDoc = XDocument.Load(xmlStreamReader);
        }
        catch (Exception loadException)
        {
            ErrorInformer.AddErrorMessage($"Error while loading {simID} device defines document");
            ErrorInformer.AddException(loadException);
            return true;
        }
            
        XElement root = deviceDefinesDoc.Root;
        XElement templateElement = null;
        Dictionary<string, string> identifiedDevices = new Dictionary<string, string>();
        bool codemastersDevicesRenamed = false;
            
        if (root == null)
        {
            return true;
        }

        // Scans every direct child of the root and records which known ids it holds; matching is
        // exact and case-sensitive.
        foreach (XElement deviceEl in root.Elements())
        {
            bool foundDevice = false;
            foreach (XAttribute attribute in deviceEl.Attributes())
            {
                //Try templateElement
                XAttribute attr = deviceEl.Attribute("name");
                if (attr != null)
                {
                    if (attr.Value.Equals(deviceConfig.existingDeviceToCopyName))
                    {
                        templateElement = deviceEl;
                    }
                }
                
                //Check code masters device Ids
                if (!attribute.Name.ToString().Equals("id"))
                {
                    continue;
                }
                    
                foreach (KeyValuePair<string, string> keyValuePair in codemastersDeviceIdsAndNames)
                {
                    if (!keyValuePair.Key.Equals(attribute.Value))
                    {
                        continue;
                    }

                    foundDevice = true;

                    // Keyed by id, so the same id appearing in several elements counts once in the
                    // comparison below.
                    identifiedDevices[keyValuePair.Key] = keyValuePair.Value;

                    string correctDeviceName = keyValuePair.Value;
                    // Renaming needs a name attribute on the element; the correct name carries the
                    // prefix added by FormatDeviceNameForDeviceDefines, so an unprefixed name is
                    // rewritten.
                    if ((attr != null && attr.Value != correctDeviceName) && adjustNamesIfChanged)
                    {
                        attr.Value = correctDeviceName;
                        codemastersDevicesRenamed = true;
                    }

                    // Each attribute can match at most one id; once the element has matched, its
                    // remaining attributes are skipped.
                    break;
                }

                if (foundDevice)
                {
                    break;
                }
            }
        }

        // Closes the read handle before any save, because SaveXDocument opens the same path for
        // writing.
        xmlStreamReader.Close();
        
        //We didn't file any missing devices, save the renaming of devices and return.
        if (identifiedDevices.Count == codemastersDeviceIdsAndNames.Count)
        {
            if (codemastersDevicesRenamed)
            {
                return !SaveXDocument(defineFilePath, deviceDefinesDoc);
            }
            return false;
        }

        // Nothing can be added without a template element or when this is only a check, so the
        // devices count as still missing.
        if (templateElement == null || !addMissingDevices)
        {
            return true;
        }

        // ToList fixes the set of missing ids before the root is changed below.
        foreach (string missingDeviceId in codemastersDeviceIdsAndNames.Keys.Where(codemastersDeviceIdString =>
                     !identifiedDevices.Keys.Contains(codemastersDeviceIdString)).ToList())
        {
            string missingDeviceName = codemastersDeviceIdsAndNames[missingDeviceId];
            // The XElement copy constructor makes a deep copy, so the new entry keeps the
            // template's other attributes and children with only id and name replaced.
            XElement newDeviceElement = new XElement(templateElement);

            XAttribute idAttribute = newDeviceElement.Attribute("id");
            if (idAttribute != null)
            {
                idAttribute.Value = missingDeviceId;
            }

            XAttribute nameAttribute = newDeviceElement.Attribute("name");
            if (nameAttribute != null)
            {
                nameAttribute.Value = missingDeviceName;
            }
            
            // New entries are appended after all existing children of the root.
            root.Add(newDeviceElement);
        }
        
        // The result is negated so that a failed save reports the devices as still missing.
        return !SaveXDocument(defineFilePath, deviceDefinesDoc);
    }
    
    private static bool SaveXDocument(string fullPath, XDocument deviceDefinesDoc)
    {
        Exception streamWriterException;

        using TextWriter xmlStreamWriter = StreamWriterWrapper.GetStreamWriter(param => new StreamWriter(param), fullPath, out streamWriterException);
        if (streamWriterException != null)
        {
            // The wrapper has logged the exception; false reports the file as not saved, so the
            // calling check returns true as it does for the read-side failures.
            return false;
        }
        
        // The document is saved through the open writer; the using declaration disposes it again
        // when the method returns.
        deviceDefinesDoc.Save(xmlStreamWriter);
        xmlStreamWriter.Close();
        xmlStreamWriter.Dispose();
        return true;
    }
    
    private string FormatDeviceNameForDeviceDefines(string deviceName)
    {
        // Prefixes a fixed word and a space to the device name, so every name stored in
        // codemastersDeviceIdsAndNames, and every name written to the file, carries that prefix.
        return "Calvelin " + deviceName;
    }
}
