using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;

/// <summary>
/// Builds a row for each game of the game settings page, sorts the rows of games that were found
/// from the others, and runs the actions added for the rows' buttons. The actions are kept over
/// a rebuild of the rows; one already held is not added again.
/// </summary>
public class GameSettingGameHandler : MonoBehaviour
{
    public List<GameSettingGame> games = new List<GameSettingGame>();
    [SerializeField] private GameSettingItemHandler itemPrefab;
    [SerializeField] private Transform activeItemsParent;
    [SerializeField] private Transform inactiveItemsParent;

    private readonly List<Action<GameSettingItemHandler>> savePortActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> installPluginActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> uninstallPluginActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> pathUpdateActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> addActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> removeActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> patchActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> driveSetupEnableActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler>> driveSetupDisableActions = new List<Action<GameSettingItemHandler>>();
    private readonly List<Action<GameSettingItemHandler, bool>> driveSetupCSVDeleteActions = new List<Action<GameSettingItemHandler, bool>>();
    private readonly List<Action<bool>> button360HzActions = new List<Action<bool>>();

    public List<GameSettingItemHandler> GameSettingItemHandlers { get; } = new List<GameSettingItemHandler>();
    public List<GameSettingItemHandler> ItemHandlersActive { get; } = new List<GameSettingItemHandler>();
    public List<GameSettingItemHandler> ItemHandlersInactive { get; } = new List<GameSettingItemHandler>();

    /// <summary>
    /// Replaces the rows with new ones, one per game, each showing the game's own set-up.
    /// </summary>
    public void Init()
    {
        foreach (GameSettingItemHandler oldItemHandler in GameSettingItemHandlers)
        {
            Destroy(oldItemHandler.gameObject);
        }
        GameSettingItemHandlers.Clear();

        foreach (GameSettingGame game in games)
        {
            GameSettingItemHandler itemHandler = Instantiate(itemPrefab, inactiveItemsParent);
            itemHandler.Init(game, item => RunActions(pathUpdateActions, item));
            itemHandler.buttonSavePorts.onClick.AddListener(() => RunActions(savePortActions, itemHandler));
            itemHandler.buttonInstallPlugin.onClick.AddListener(() => RunActions(installPluginActions, itemHandler));
            itemHandler.buttonUninstallPlugin.onClick.AddListener(() => RunActions(uninstallPluginActions, itemHandler));
            itemHandler.buttonAddGame.onClick.AddListener(() => RunActions(addActions, itemHandler));
            itemHandler.buttonRemoveGame.onClick.AddListener(() => RunActions(removeActions, itemHandler));
            itemHandler.buttonPatch.onClick.AddListener(() => RunActions(patchActions, itemHandler));
            itemHandler.buttonDriveSetupEnable.onClick.AddListener(() => RunActions(driveSetupEnableActions, itemHandler));
            itemHandler.buttonDriveSetupDisable.onClick.AddListener(() => RunActions(driveSetupDisableActions, itemHandler));
            itemHandler.toggleButtonDeleteCSV.AddToToggleButtonDelegate(state =>
            {
                driveSetupCSVDeleteActions.ForEach(action => action(itemHandler, state));
                itemHandler.enabledStateChanged = true;
            });
            itemHandler.button360Hz.AddToToggleButtonDelegate(state => button360HzActions.ForEach(action => action(state)));
            GameSettingItemHandlers.Add(itemHandler);
        }
        SortActiveAndInactiveItemHandlers();
    }

    /// <summary>
    /// Rows of games found (set-up other than GameNotDetected) go to the active list, the others
    /// to the inactive one, each under its own parent in the games' order.
    /// </summary>
    public void SortActiveAndInactiveItemHandlers()
    {
        ItemHandlersActive.Clear();
        ItemHandlersInactive.Clear();
        foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
        {
            bool active = itemHandler.CurrentGameSettingType != GameSettingType.GameNotDetected;
            (active ? ItemHandlersActive : ItemHandlersInactive).Add(itemHandler);
            itemHandler.transform.SetParent(active ? activeItemsParent : inactiveItemsParent, false);
        }
    }

    /// <summary>
    /// A game not found can be added. A game the user added can be removed. The folder can be
    /// changed for found games whose set-up needs it: plugin games and the games whose device
    /// file is patched (the keys of patchGames).
    /// </summary>
    public void UpdateItemHandlerAddAndRemoveButtonStates(Dictionary<Sim_ID, CodemastersDeviceConfig> patchGames)
    {
        foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
        {
            bool active = ItemHandlersActive.Contains(itemHandler);
            Sim_ID simID = itemHandler.game.simID;
            itemHandler.buttonAddGame.gameObject.SetActive(!active);
            itemHandler.buttonRemoveGame.gameObject.SetActive(active && GlobalData.GetShowAlways(simID));
            itemHandler.buttonChangePath.gameObject.SetActive(active &&
                (itemHandler.game.gameSettingType == GameSettingType.PluginSetup || patchGames.ContainsKey(simID)));
        }
    }

    public void AddGameSavePortButtonActions(Action<GameSettingItemHandler> action)
    {
        AddOnce(savePortActions, action);
    }

    public void AddGameInstallPluginButtonActions(Action<GameSettingItemHandler> action)
    {
        AddOnce(installPluginActions, action);
    }

    public void AddGameUninstallPluginButtonActions(Action<GameSettingItemHandler> action)
    {
        AddOnce(uninstallPluginActions, action);
    }

    public void AddGamePathUpdateActions(Action<GameSettingItemHandler> action)
    {
        AddOnce(pathUpdateActions, action);
    }

    public void AddGameAddButtonAction(Action<GameSettingItemHandler> action)
    {
        AddOnce(addActions, action);
    }

    public void AddGameRemoveButtonAction(Action<GameSettingItemHandler> action)
    {
        AddOnce(removeActions, action);
    }

    public void AddGamePatchButtonAction(Action<GameSettingItemHandler> action)
    {
        AddOnce(patchActions, action);
    }

    public void Add360HzButtonAction(Action<bool> action)
    {
        AddOnce(button360HzActions, action);
    }

    public void AddGameDriveSetupEnableAction(Action<GameSettingItemHandler> action)
    {
        AddOnce(driveSetupEnableActions, action);
    }

    public void AddGameDriveSetupDisableAction(Action<GameSettingItemHandler> action)
    {
        AddOnce(driveSetupDisableActions, action);
    }

    public void AddGameDriveSetupCSVDeleteAction(Action<GameSettingItemHandler, bool> action)
    {
        AddOnce(driveSetupCSVDeleteActions, action);
    }

    private static void AddOnce<T>(List<T> actions, T action)
    {
        if (!actions.Contains(action))
        {
            actions.Add(action);
        }
    }

    /// <summary>
    /// The row's state may have changed by the actions, so its markers are refreshed after them.
    /// </summary>
    private static void RunActions(List<Action<GameSettingItemHandler>> actions, GameSettingItemHandler itemHandler)
    {
        foreach (Action<GameSettingItemHandler> action in actions.ToArray())
        {
            action(itemHandler);
        }
        itemHandler.enabledStateChanged = true;
    }
}
