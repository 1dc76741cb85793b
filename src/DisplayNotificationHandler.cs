/*
 * Watches game data and decides which display notifications exist and which state they play, using
 * a configured list of DisplayNotificationData entries. Each entry names the game data identifier
 * it follows, whether that value is a bool or a string, and how its text, color and sprites are
 * built. Game data events spawn matching notifications directly; every frame, bool entries are
 * polled to spawn, idle or replay notifications and to stop them once the value turns false.
 * String entries are spawned when the display profile changes and brought forward whenever their
 * value differs from the one last stored. All spawning and stopping goes through
 * MediatorDisplayLayout.
 */
using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using MyBox;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Color = UnityEngine.Color;

/// <summary>
/// One configured notification: the data it follows, the type and priority passed to the mediator,
/// and how its text and color are produced.
/// </summary>
[Serializable]
public class DisplayNotificationData
{
    [SearchableEnum] public GameDataIdentifier identifier;
    [SearchableEnum] public DisplayNotificationType type;
    [SearchableEnum] public DisplayNotificationDataType dataType;
    /// <summary>
    /// The inspector shows the fixed color only when useDisplayColor is off and the style name only
    /// when it is on; GetColor follows the same flag.
    /// </summary>
    [ConditionalField(nameof(useDisplayColor), true), SerializeField] public Color color;
    [ConditionalField(nameof(useDisplayColor)), SerializeField] public ColorStyleNamesDisplay colorDisplay;
    public int priority = 100; // higher number == higher priority
    public Sprite sprite;
    public Sprite spriteNonTint;
    
    public bool onlyHoldState;
    public bool useGameData;
    public bool useDisplayColor;
    public bool overrideNotificationDataTextString;
    [FormerlySerializedAs("skipIntro")] public bool skipOverlay;   // will skip intro

    [ConditionalField(nameof(overrideNotificationDataTextString))] public LocalizedString overrideDataTextString;
    
    /// <summary>
    /// For a game data name "Speed" with value "12": with overrideNotificationDataTextString set,
    /// the localized override is returned alone; with useGameData the result is "Speed: 12";
    /// otherwise just "Speed".
    /// </summary>
    public string GetDataName()
    {
        if (overrideNotificationDataTextString)
        {
            return overrideDataTextString.GetLocalizedString();
        }
        return useGameData? GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier).GetLocalizedString()+ ": " + GameDataMediator.GetGameDataString(identifier) 
            : GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier).GetLocalizedString();
    }

    public Color GetColor()
    {
        if (!useDisplayColor)
        {
            return color;
        }
        return ColorStyleUtil.GetDisplayColorFromStyle(colorDisplay);
    }
    
}
/// <summary>
/// Singleton that owns the configured notifications; GetFirstNotificationOfType reads them through
/// Instance.
/// </summary>
public class DisplayNotificationHandler : SingletonMonoBehaviour<DisplayNotificationHandler>
{
    [SerializeField] private List<DisplayNotificationData> possibleNotifications;
    /// <summary>
    /// Identifiers whose bool notification this handler spawned; CheckBoolIdentifiersDetected polls
    /// them to stop notifications whose value turned false. An identifier is added again on every
    /// spawn.
    /// </summary>
    List<GameDataIdentifier> boolIdentifiersDetected = new List<GameDataIdentifier>();
    /// <summary>
    /// Each string entry spawned on the last profile change, paired with its value at that time, so
    /// later frames can detect a change.
    /// </summary>
    List<SerializableKeyValuePair<GameDataIdentifier, string>> stringIdentifiersDetected = new List<SerializableKeyValuePair<GameDataIdentifier, string>>();

    
    void Start()
    {
        // Registration happens once the singleton starts, so game data events raised before Start
        // are not seen here.
        ProfileManagerHandler.Display.AddProfileChangeAction(OnProfileChanged);
        GameDataMediator.GameDataEvent += OnGameDataEvent;
    }

    void Update()
    {
        // Polled every frame rather than driven by events: bool entries are spawned or re-stated
        // first, then the detected bool and string identifiers are checked for a stop or a change.
        CheckGameDataBools();
        CheckIdentifiersDetected();
    }

    void OnProfileChanged()
    {
        // All notifications are destroyed first so the string notifications for the new profile
        // are spawned fresh.
        MediatorDisplayLayout.DestroyAllNotifications();
        CheckGameDataStrings();
    }
    
    void OnGameDataEvent(object sender, GameDataEventArgs gameDataEventArgs)
    {
        // Every entry with the event's identifier spawns, so two entries sharing an identifier
        // produce two notifications, each of its own type.
        foreach (var notification in possibleNotifications)
        {
            if (notification.identifier == gameDataEventArgs.Id)
            {
                MediatorDisplayLayout.SpawnDisplayNotification(notification, notification.type);
            }
        }
    }
    
    void CheckGameDataBools()
    {
        foreach (var item in possibleNotifications)
        {
            if(item.dataType == DisplayNotificationDataType.BOOL)
            {
                // Only true values are acted on here; a false value is handled by
                // CheckBoolIdentifiersDetected, which stops the notification.
                var displayLayoutNotificationHandler = MediatorDisplayLayout.GetNotificationIfExists(item.identifier, item.type);
                bool identifierBoolValue = GameDataMediator.GetGameDataBool(item.identifier);
                if (identifierBoolValue)
                {
                    if (displayLayoutNotificationHandler == null) // if identifier is true && identifier doesnt exist, add identifier to detection
                    {
                        boolIdentifiersDetected.Add(item.identifier);
                        MediatorDisplayLayout.SpawnDisplayNotification(item, item.type);
                    }else if (MediatorDisplayLayout.DoesHigherPriorityNotificationOfTypeExist(item)) //there is a higher priority notification, idle this notification
                    {
                        displayLayoutNotificationHandler.PlayIdleState();
                    }else if (displayLayoutNotificationHandler.currentState == LayoutNotificationStates.END || displayLayoutNotificationHandler.currentState == LayoutNotificationStates.NONE) // this is no longer a higher notification, play initial state
                    {
                        displayLayoutNotificationHandler.PlayInitialState();
                    }
                }
            }
        }
    }

    void CheckGameDataStrings()
    {
        // Clears the detected pairs and the mediator's listOfNotification before scanning; each
        // STRING entry for which NotificationExists is false is paired with its current value and
        // spawned.
        stringIdentifiersDetected.Clear();
        MediatorDisplayLayout.Instance.listOfNotification.Clear();
        foreach (var item in possibleNotifications)
        {
            if(item.dataType == DisplayNotificationDataType.STRING)
            {
               string identifierStringValue = GameDataMediator.GetGameDataString(item.identifier);
               if(!MediatorDisplayLayout.NotificationExists(item.identifier, item.type))
               {
                   var idenifierStringpair = new SerializableKeyValuePair<GameDataIdentifier, string>
                   {
                       Key = item.identifier,
                       Val = identifierStringValue
                   };
                   stringIdentifiersDetected.Add(idenifierStringpair);
                   MediatorDisplayLayout.SpawnDisplayNotification(item, item.type);
               }
            }
        }
    }
    
    void CheckIdentifiersDetected()
    { 
        CheckBoolIdentifiersDetected();
        CheckStringIdentifiersChanged();
    }

    void CheckBoolIdentifiersDetected()
    {
        // Skipped entirely while no sim is running, so bool notifications are only stopped during
        // a running sim.
        if(!GlobalData.IsASimRunning)
        {
            return;
        }
        foreach (var identifier in boolIdentifiersDetected)
        {
            
            if(MediatorDisplayLayout.IsNotificationWithIdentifierPlaying(identifier)) 
            { //hotfix, as if you exited loading, these notifications still remain as notifications wont be destroyed.
                // A notification is stopped only while it is playing and its bool has turned
                // false; the stop is requested by identifier alone, without the type.
                bool identifierBoolValue = GameDataMediator.GetGameDataBool(identifier);
                if (!identifierBoolValue)
                {
                    MediatorDisplayLayout.StopDisplayNotification(identifier);
                }
            }
        }
    }
    void CheckStringIdentifiersChanged()
    {
        foreach(var idenifierStringpair in stringIdentifiersDetected)
        {
            var newIdentifierStringValue = GameDataMediator.GetGameDataString(idenifierStringpair.Key);
            // Plain string comparison against the value stored at spawn or at the last change.
            if(newIdentifierStringValue != idenifierStringpair.Val)
            {
                // The stored value is updated even when not connected, so a change seen while
                // disconnected does not bring the notification forward later.
                idenifierStringpair.Val = newIdentifierStringValue;
                if (GlobalData.ConnectionInfo ==  Assets.Race_Hub_Scripts.Services.SimData.ConnectionState.Connected)
                {
                    foreach (DisplayNotificationData notification in possibleNotifications)
                    {
                        // Each matching entry is passed to SetNotificationAsLastChild and then to
                        // PopPermanentNotification, in that order.
                        if (notification.identifier == idenifierStringpair.Key)
                        {
                            MediatorDisplayLayout.SetNotificationAsLastChild(notification);
                            MediatorDisplayLayout.PopPermanentNotification(notification);
                        }
                    }
                }
                
            }
        }
    }
    /// <summary>
    /// Returns the first entry of the given type in configured order, or null when none matches; it
    /// reads the list through the singleton Instance, so the handler must exist.
    /// </summary>
    public static DisplayNotificationData GetFirstNotificationOfType(DisplayNotificationType type)
    {
        foreach (DisplayNotificationData notification in Instance.possibleNotifications)
        {
            if (notification.type == type)
            {
                return notification;
            }
            
        }
        return null;
    }
}
