using Mediators.LedRendering;
using ProfileManagement;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

/// <summary>
/// A service for managing LEDs, and tracking all the effects.
/// </summary>
public class LEDEffectService : SingletonMonoBehaviour<LEDEffectService>, IProfileBuilder<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables>
{
    //Track all Effect Layout Elements.
    //Use the idetifier as a key for quick lookup of data from external. 
    //If a key already exists, just override with the new one. This will happen when a profile is loaded, since it will destroy the old one, and replace it with a new one.
    Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> identifierLayoutPairs = new Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>();

    //Watch here to see when a new effect is added 
    private bool newEffectAdded = false;
    List<Action> newEffectAddedActions = new List<Action>();


    //Similarly, watch when an effect is updated (serializables are changed). We require this to update Profiles, etc
    private bool effectUpdated = false;
    List<Action> effectUpdatedActions = new List<Action>();

    private void Awake()
    {

        // Clears entries kept over from an earlier scene load so stale elements are not treated as
        // live.
        identifierLayoutPairs.Clear(); //Required for Unity's weird scene context reloading
    }

    private void Start()
    {
        // Every LED profile change loads the new profile's data into the elements registered now.
        ProfileManagerHandler.LED.AddProfileChangeAction(ProfileChanged);
    }

    private void Update()
    {
        // Flags are cleared after their actions run, so a flag set during those actions is also
        // lost.
        if (newEffectAdded)
        {
            ActionUtil.RunActionList(newEffectAddedActions);
            newEffectAdded = false;
        }

        if (effectUpdated)
        {
            // Goes through Instance, which on the singleton is this same object.
            ActionUtil.RunActionList(Instance.effectUpdatedActions);
            effectUpdated = false;
        }
    }

    /// <summary>
    /// Elements that register after this call keep their current settings until a later profile
    /// change.
    /// </summary>
    private void ProfileChanged()
    {
        OverrideSerializables(ProfileManagerHandler.LED.GetCurrentProfile());
    }

    /// <summary>
    /// Forces all display effects to register again
    /// Can be used if something was missed due to Unity quirks (such as Start() order of objects)
    /// </summary>
    public static void ForceRegisterLayoutElements()
    {
        // Copies the elements first, since RegisterSelf calls RegisterEffect, which changes the
        // dictionary that is being enumerated.
        List<DisplayLayoutElementBase> toReregister = new List<DisplayLayoutElementBase>();
        foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> kvPair in Instance.identifierLayoutPairs)
        {
            toReregister.Add(kvPair.Value);
        }       
        foreach (DisplayLayoutElementBase layoutElement in toReregister)
        {
            layoutElement.RegisterSelf();
        }
    }

    /// <summary>
    /// Registers a new Effect.
    /// A "Identifier" refers to the serializable identifiers, which should define tha data for each output and the serial number of the Element
    /// A "LayoutElement" refers to the script that will be doing the loop calculations to return color.
    /// The reason you cannot mix and match identifiers, is as so you don't get a scenario where an Idenfier has duplicated data from after a profile has been loaded.
    /// Due to trees getting deep, it's easier to just use the Idenfier data everywhere specially for changing game source
    /// </summary>
    /// <param name="identifier"></param>
    /// <param name="layoutElement"></param>
    public static void RegisterEffect(DisplayLayoutElementIdentifier identifier, DisplayLayoutElementBase layoutElement)
    {
        //First remove any instances where the value is the same. (This is because on start, we also need to call RecieveNewData on profile changed, which would always grow the list)
        List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>> toRemove = new List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>>();

        // Scans every pair for this element object, so an element that re-registers under a new
        // identifier drops its old key and holds only one entry.
        foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> kvPair in Instance.identifierLayoutPairs)
        {
            if (kvPair.Value == layoutElement)
            {
                toRemove.Add(kvPair);
            }
        }

        // Removal runs after the scan because removing keys while enumerating the dictionary
        // throws.
        foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> key in toRemove)
        {
            Instance.identifierLayoutPairs.Remove(key.Key);
        }

        //Add pair
        Instance.identifierLayoutPairs[identifier] = layoutElement;
        // Listeners are not run here; Update runs them once on the next frame, so many
        // registrations in one frame give a single notification.
        Instance.newEffectAdded = true;
    }


    /// <summary>
    /// Adds a new effect added action, which is called whenever a new effect is determined to be added (Finished processing identifiers and new ones added)
    /// </summary>
    /// <param name="action"></param>
    public static void AddNewEffectAddedAction(Action action)
    {
        // Actions are never removed and are kept for the lifetime of the service.
        Instance.newEffectAddedActions.Add(action);
    }

    public static void AddEffectUpdatedAction(Action action)
    {
        Instance.effectUpdatedActions.Add(action);
    }

    /// <summary>
    /// Gets all currently processing LED inputs (registered by effects).
    /// These are used to ensure no Devices/Slots are duplicated and the same slot has 2 different indentifiers.
    /// Likely need to extend more in future, such as when user has enabled "Priority to more detailed Identifiers over general identifiers.
    /// </summary>
    /// <returns></returns>
    public static Dictionary<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>.KeyCollection GetLEDEffectIdentifiers()
    {
        // This is the live key collection, so registering during an enumeration of it throws.
        return Instance.identifierLayoutPairs.Keys;
    }

    /// <summary>
    /// Call this whenever an effect calculation was changed to trigger profile change listeners, i.e. to change save files tagged as "Modified"
    /// </summary>
    public static void EffectUpdated()
    {
        // Only raises a flag; listeners run on the next Update, once per frame however many calls
        // came before.
        Instance.effectUpdated = true;
    }

    public ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables> BuildProfileFromCurrentSetup()
    {
        // Each call without an id gets a fresh Guid, so every built profile has a unique id.
        return BuildProfileFromCurrentSetup(System.Guid.NewGuid());
    }

    public static ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables> BuildProfileFromCurrentSetup(Guid id)
    {

        // Re-registers first so elements that missed registration because of Start order still
        // appear in the saved profile.
        ForceRegisterLayoutElements();

        ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables> values = new ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables>();
        // Saves only the identifier serializables; the layout elements themselves are rebuilt when
        // a profile loads.
        List<DisplayLayoutElementIdentifierSerializables> serializables = Instance.identifierLayoutPairs.Select(pair => pair.Key.Serializables).ToList();
        values.ReplaceSerializables(serializables);
        values.id = id.ToString();

        //add default led color setup as smoothly as possible
        values.ReplaceSerializablesSingle(BuildDefaultLEDSerializables());

        return values;

    }

    /// <summary>
    /// Saves colour, brightness and LED on/off for wheelbase, pedals, handbrake and shifter in the
    /// same order in three parallel lists, plus the steering wheel zone brightnesses and idle
    /// brightness.
    /// </summary>
    private static Display.Profile.DefaultLEDSerializables BuildDefaultLEDSerializables()
    {
        Display.Profile.DefaultLEDSerializables serializables = new Display.Profile.DefaultLEDSerializables();

        //wheelbase
        Color wheelbaseColor = LedMediatorWheelbase.BaseColor;
        float wheelbaseBrightness = LedMediatorWheelbase.BrightnessLeds;
        bool wheelbaseLedToggle = LedMediatorWheelbase.LedToggle;

        serializables.deviceDefaultColor.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, Color>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase, Val = wheelbaseColor });
        serializables.deviceDefaultBrightness.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, float>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase, Val = wheelbaseBrightness });
        serializables.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, bool>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase, Val = wheelbaseLedToggle });

        //pedals
        Color pedalsColor = LedMediatorPedals.BaseColor;
        float pedalsBrightness = LedMediatorPedals.BrightnessLeds;
        bool pedalsLedToggle = LedMediatorPedals.LedToggle;

        serializables.deviceDefaultColor.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, Color>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Pedal, Val = pedalsColor });
        serializables.deviceDefaultBrightness.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, float>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Pedal, Val = pedalsBrightness });
        serializables.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, bool>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Pedal, Val = pedalsLedToggle });

        //handbrake
        Color handbrakeColor = LedMediatorHandbrake.BaseColor;
        float handbrakeBrightness = LedMediatorHandbrake.BrightnessLeds;
        bool handbrakeLedToggle = LedMediatorHandbrake.LedToggle;

        serializables.deviceDefaultColor.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, Color>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Handbrake, Val = handbrakeColor });
        serializables.deviceDefaultBrightness.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, float>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Handbrake, Val = handbrakeBrightness });
        serializables.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, bool>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.Handbrake, Val = handbrakeLedToggle });

        //shifter
        Color shifterColor = LedMediatorShifter.BaseColor;
        float shifterBrightness = LedMediatorShifter.BrightnessLeds;
        bool shifterLedToggle = LedMediatorShifter.LedToggle;

        serializables.deviceDefaultColor.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, Color>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.GearShifter, Val = shifterColor });
        serializables.deviceDefaultBrightness.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, float>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.GearShifter, Val = shifterBrightness });
        serializables.deviceDefaultLedToggle.Add(new SerializableKeyValuePair<QuavaVex.SimSportsDevices.SimDeviceType, bool>() { Key = QuavaVex.SimSportsDevices.SimDeviceType.GearShifter, Val = shifterLedToggle });

        //steeringwheel 
        serializables.steeringwheelBrightnessZoneButtons = LedMediatorSteeringWheel.brightnessButtonLeds;
        serializables.steeringwheelBrightnessZoneRev = LedMediatorSteeringWheel.brightnessRpmLeds;
        serializables.steeringwheelBrightnessZoneFlag = LedMediatorSteeringWheel.brightnessFlagLeds;

        //idle mode brightness
        serializables.idleModeBrightness = LedMediatorMaster.IdleModeBrightness;

        return serializables;

    }

    /// <summary>
    /// Overrides existing serializables that have a one to one data match with a passed profile.
    /// This is used with saving and loading, so all settings are preserved even if the device is not loaded
    /// </summary>
    /// <param name="profile"></param>
    public static void OverrideSerializables(ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, Display.Profile.DefaultLEDSerializables> profile)
    {
        List<DisplayLayoutElementIdentifierSerializables> profileSerializables = profile.GetSerializables().ToList();
        // Works on copies so entries can be removed while matching without touching the live
        // dictionary.
        List<KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase>> currentElements = Instance.identifierLayoutPairs.ToList();

        // Profile entries with no live element, and elements with no profile entry, are left
        // unchanged.
        for (int i = 0; i < profileSerializables.Count; i++)
        {
            DisplayLayoutElementIdentifierSerializables profileSerializable = profileSerializables[i];
            for (int j = 0; j < currentElements.Count; j++)
            {
                KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> pair = currentElements[j];
                // Matching is one to one: a matched element and profile entry both leave their
                // lists, so each profile entry sets up at most one element.
                if (pair.Key.Serializables.Compare(profileSerializable))
                {
                    pair.Key.Serializables = profileSerializable;
                    pair.Value.SetupFromSerializables(profileSerializable);
                    currentElements.RemoveAt(j);
                    // Stepping i back keeps the index on the entry that slid into this slot;
                    // without it that entry would be skipped.
                    profileSerializables.RemoveAt(i);
                    i -= 1;
                    break;
                }
            }
        }

    }


    /// <summary>
    /// Clears and stops all effects managed by Identifiers. This should be called when something like profile change happens
    /// </summary>
    /// 
    public static void StopEffects(QuavaVex.SimSportsDevices.SimDeviceType deviceType = QuavaVex.SimSportsDevices.SimDeviceType.None)
    {
        foreach (var identifier in GetLEDEffectIdentifiers())
        {
            // With None every effect stops; otherwise only effects whose device type matches
            // the given type are stopped.
            if(deviceType == QuavaVex.SimSportsDevices.SimDeviceType.None || identifier.Serializables.SimDeviceType == deviceType)
            {
                identifier.stopEffectAction.Invoke();
            }  
        }
    }

    /// <summary>
    /// Plays a demo of the Identifer on the device, this is mainly for testing or showing a rough idea of what the LEDs will look like on the devices
    /// Pass the identitier you want to test, as well as an optional duration. (After the duration, the effects will be returned to normal).
    /// </summary>
    public static void DemoEffect(GameDataWrapper.GameDataIdentifier dataIdentifier, QuavaVex.SimSportsDevices.SimDeviceType deviceType = QuavaVex.SimSportsDevices.SimDeviceType.None, float demoTime = 2)
    {
        // Stops the other effects first so the demo is not mixed with them.
        StopEffects(deviceType);

        foreach (var identifier in GetLEDEffectIdentifiers())
        {
            // Only the first game data identifier is compared; this throws if an identifier has an
            // empty GameDataIdentifiers list.
            if (dataIdentifier == identifier.Serializables.GameDataIdentifiers[0]) //Just check for first index
            {
                 if (deviceType == QuavaVex.SimSportsDevices.SimDeviceType.None || identifier.Serializables.SimDeviceType == deviceType)
                {
                    // Passing true with demoTime, for example 2 seconds by default, runs the
                    // effect on override data for that long.
                    identifier.overrideDataAction.Invoke(true, demoTime);
                }      
            }    
        }

    }

    /// <summary>
    /// Gets all gamedata identifiers current used by effects to filter out only what is required to be passed to the devices
    /// </summary>
    /// <returns></returns>
    public static List<GameDataWrapper.GameDataIdentifier> GetAllUsedIdentifiers()
    {
        List<GameDataWrapper.GameDataIdentifier> values = new List<GameDataWrapper.GameDataIdentifier>();
        foreach (KeyValuePair<DisplayLayoutElementIdentifier, DisplayLayoutElementBase> kvPair in Instance.identifierLayoutPairs)
        {
            foreach (GameDataWrapper.GameDataIdentifier dataIdentifier in kvPair.Key.Serializables.GameDataIdentifiers)
            {
                values.Add(dataIdentifier);
            }
        }

        // Several effects can use the same game data, so duplicates are dropped and first-seen
        // order is kept.
        return values.Distinct().ToList();
    }
}
