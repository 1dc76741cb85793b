using System;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using MenuHandling.DialogBoxes;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// One game's row on the game settings page: its name and folder, the controls of its kind of
/// set-up (ports, plugin, drive files, iRacing's 360 Hz option) and its state markers. The
/// buttons are wired by GameSettingGameHandler.
/// </summary>
public class GameSettingItemHandler : MonoBehaviour
{
    public GameSettingGame game;
    public bool isFFBPatchGame;
    /// <summary>
    /// Set whenever the row's set-up changes, so the markers are refreshed; whoever refreshes
    /// them clears it.
    /// </summary>
    public bool enabledStateChanged = true;

    [SerializeField] private TMP_Text gameNameText;
    [SerializeField] private TMP_Text gamePathText;
    [SerializeField] private LocalizedString gamePathDialogText;

    [Header("Set-up groups")]
    [SerializeField] private GameObject portSetupGroup;
    [SerializeField] private GameObject pluginSetupGroup;
    [SerializeField] private GameObject manualSetupGroup;
    [SerializeField] private GameObject driveFileSetupGroup;
    [SerializeField] private GameObject group360Hz;
    [SerializeField] private GameObject group360HzActive;
    [SerializeField] private GameObject indicator360HzActive;

    [Header("Markers")]
    [SerializeField] private GameObject checkMarker;
    [SerializeField] private GameObject checkGrayMarker;
    [SerializeField] private GameObject infoMarker;
    [SerializeField] private GameObject unknownMarker;
    [SerializeField] private GameObject warningMarker;

    [Header("Controls")]
    public TMP_InputField inputFieldPortIn;
    public TMP_InputField inputFieldPortOut;
    public Button buttonSavePorts;
    public Button buttonInstallPlugin;
    public Button buttonUninstallPlugin;
    public Button buttonChangePath;
    public Button buttonAddGame;
    public Button buttonRemoveGame;
    public Button buttonPatch;
    public Button buttonDriveSetupEnable;
    public Button buttonDriveSetupDisable;
    public ToggleButtonHandler toggleButtonDeleteCSV;
    public ToggleButtonHandler button360Hz;

    private Action<GameSettingItemHandler> gamePathEntered;
    private bool pluginInstalled;

    /// <summary>
    /// The set-up the row shows: the game's own, or GameNotDetected.
    /// </summary>
    public GameSettingType CurrentGameSettingType { get; private set; }

    public bool PluginInstalled
    {
        get => pluginInstalled;
        set
        {
            pluginInstalled = value;
            buttonInstallPlugin.gameObject.SetActive(!value);
            buttonUninstallPlugin.gameObject.SetActive(value);
            enabledStateChanged = true;
        }
    }

    /// <summary>
    /// Shows the game; gamePathEntered runs when the user has entered a folder for it.
    /// </summary>
    public void Init(GameSettingGame settingGame, Action<GameSettingItemHandler> onGamePathEntered)
    {
        game = settingGame;
        gamePathEntered = onGamePathEntered;
        gameNameText.text = game.gameName;
        gamePathText.text = game.GameSaveInfo.gamePath;
        buttonChangePath.onClick.AddListener(SetupGamePathDialog);
        bool enabled = GlobalData.GetEnabledState(game.simID).isEnabled == is_enabled.Enabled;
        PluginInstalled = enabled;
        buttonDriveSetupEnable.gameObject.SetActive(!enabled);
        buttonDriveSetupDisable.gameObject.SetActive(enabled);
        toggleButtonDeleteCSV.SetButtonState(GlobalData.GetAutoDeleteState(game.simID) == is_enabled.Enabled, true);
        SetGameSettingType(game.gameSettingType);
        Set360HzAvailableState(false);
    }

    public void SetGameSettingType(GameSettingType type)
    {
        CurrentGameSettingType = type;
        portSetupGroup.SetActive(type == GameSettingType.PortSetup);
        pluginSetupGroup.SetActive(type == GameSettingType.PluginSetup);
        manualSetupGroup.SetActive(type == GameSettingType.ManualSetup);
        driveFileSetupGroup.SetActive(type == GameSettingType.DriveFileSetup);
        gamePathText.text = game.GameSaveInfo.gamePath;
        enabledStateChanged = true;
    }

    /// <summary>
    /// Asks for the game's folder. The game is then shown though it was not found, and the
    /// folder goes to the path update actions.
    /// </summary>
    public void SetupGamePathDialog()
    {
        DialogBoxHandler.SpawnTextEnterDialog(gamePathDialogText.GetLocalizedString(), path =>
        {
            GlobalData.SetShowAlways(game.simID, true);
            game.GameSaveInfo.gamePath = string.IsNullOrWhiteSpace(path) ? string.Empty : Misc.AddDirSlash(path.Trim());
            gamePathEntered?.Invoke(this);
        }, game.GameSaveInfo.gamePath);
    }

    public void SetUDPInPortInUI(int port)
    {
        inputFieldPortIn.text = port.ToString();
    }

    /// <summary>
    /// A negative port, no forwarding, leaves the field empty.
    /// </summary>
    public void SetUDPOutPortsInUI(int port)
    {
        inputFieldPortOut.text = port < 0 ? string.Empty : port.ToString();
    }

    public void SetCheckState(bool state)
    {
        checkMarker.SetActive(state);
    }

    public void SetCheckGrayState(bool state)
    {
        checkGrayMarker.SetActive(state);
    }

    public void SetInfoState(bool state)
    {
        infoMarker.SetActive(state);
    }

    public void SetUnknownState(bool state)
    {
        unknownMarker.SetActive(state);
    }

    public void SetWarningState(bool state)
    {
        warningMarker.SetActive(state);
    }

    public void SetPatchState(bool state)
    {
        buttonPatch.gameObject.SetActive(state);
    }

    public void AddGamePatchAction(Action action)
    {
        buttonPatch.onClick.AddListener(action.Invoke);
    }

    /// <summary>
    /// Shows or hides the whole 360 Hz option, which a wheelbase that supports it makes available.
    /// </summary>
    public void Set360HzAvailableState(bool state)
    {
        group360Hz.SetActive(state);
    }

    /// <summary>
    /// Shows the part of the option that tells whether 360 Hz runs, while the wheelbase is set to
    /// it.
    /// </summary>
    public void Set360HzGroupAvailableState(bool state)
    {
        group360HzActive.SetActive(state);
    }

    public void Set360ButtonState(bool state, bool withoutNotify)
    {
        button360Hz.SetButtonState(state, withoutNotify);
    }

    public void Set360ActiveState(bool state)
    {
        indicator360HzActive.SetActive(state);
    }
}
