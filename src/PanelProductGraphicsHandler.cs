/*
 * Shows the product picture for each connected sim-racing device type (pedal, wheelbase, steering
 * wheel, handbrake, shifter) by choosing one configured graphics handler per type and letting it
 * fill that type's shared image targets. OnEnable gives every handler the image lists of its type
 * and sets its device type. Start subscribes to the device manager, so an Added event redraws that
 * type from the mediator's current device and a Removed event hides the images when the removed
 * serial is the current one. Selection scores handlers by device class, manufacturer and specific
 * identifier and falls back to the best partial match, except for steering wheels, which need an
 * exact match. The static methods reach the scene object through Instance, so the singleton must
 * be alive when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Mediators.Handbrake;
using Mediators.Shifter;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using ServicesAndManagers;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Manager = QuavaVex.SimSportsDevices.Manager;

public class PanelProductGraphicsHandler : SingletonMonoBehaviour<PanelProductGraphicsHandler>
{
    /// <summary>
    /// Each device type has a pair: the image targets that are shown, and the candidate handlers
    /// set up in the editor. Every handler of a type writes into the same target lists, so the
    /// handler updated last is what appears.
    /// </summary>
    public ProductGraphicsImageTargets                                                     pedalImageTargets;
    public List<ProductGraphicsDataHandler<ProductGraphicsPedalIdentifier>>                pedalProductGraphicsDataHandlers;

    public ProductGraphicsImageTargets                                                     wheelbaseImageTargets;
    public List<ProductGraphicsDataHandler<ProductGraphicsWheelbaseIdentifier>>            wheelbaseProductGraphicsDataHandlers;

    public ProductGraphicsImageTargets                                                     steeringWheelImageTargets;
    public List<ProductGraphicsDataHandler<ProductGraphicsSteeringWheelIdentifier>>        SteeringWheelProductGraphicsDataHandlers;
    
    public ProductGraphicsImageTargets                                                     handbrakeImageTargets;
    public List<ProductGraphicsDataHandler<ProductGraphicsHandbrakeIdentifier>>            HandbrakeProductGraphicsDataHandlers;
    
    public ProductGraphicsImageTargets                                                     shifterImageTargets;
    public List<ProductGraphicsDataHandler<ProductGraphicsShifterIdentifier>>              ShifterProductGraphicsDataHandlers;

    /// <summary>
    /// Runs before Start, so every handler has its image lists and device type before any device
    /// event arrives. The scoring path reads deviceType from the first handler, and that value is
    /// only set here. Each call also hides the type's current images, so re-enabling the panel
    /// blanks them until a device is activated again.
    /// </summary>
    private void OnEnable()
    {
        SetupDataHandlers(pedalImageTargets, pedalProductGraphicsDataHandlers, SimDeviceType.Pedal);
        SetupDataHandlers(wheelbaseImageTargets, wheelbaseProductGraphicsDataHandlers, SimDeviceType.Wheelbase);
        SetupDataHandlers(steeringWheelImageTargets, SteeringWheelProductGraphicsDataHandlers, SimDeviceType.SteeringWheel);
        SetupDataHandlers(handbrakeImageTargets, HandbrakeProductGraphicsDataHandlers, SimDeviceType.Handbrake);
        SetupDataHandlers(shifterImageTargets, ShifterProductGraphicsDataHandlers, SimDeviceType.GearShifter);
    }

    private void Start()
    {
        // The subscription is made in Start, so Instance and the image targets are already set up
        // by the time an Added or Removed event is handled.
        Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
    }

    /// <summary>
    /// Returns the panel's live LED image list, not a copy, so callers can tint the LEDs on screen.
    /// SteeringWheel and any other type get a new empty list.
    /// </summary>
    public static List<Image> GetLEDImages(SimDeviceType deviceType)
    {
        if(deviceType == SimDeviceType.Pedal)
            return Instance.pedalImageTargets.ProductLEDImages;
        if(deviceType == SimDeviceType.Wheelbase) 
            return Instance.wheelbaseImageTargets.ProductLEDImages;
        if(deviceType == SimDeviceType.Handbrake) 
            return Instance.handbrakeImageTargets.ProductLEDImages;
        if(deviceType == SimDeviceType.GearShifter) 
            return Instance.shifterImageTargets.ProductLEDImages;
        
        return new List<Image>();
    }

    /// <summary>
    /// Added redraws from whichever device the mediator now reports as current for that type, which
    /// may not be the device in the event. Removed passes the event's serial, so only a matching
    /// current device's images are hidden.
    /// </summary>
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {
        // Event types other than Added and Removed are ignored.
        switch(deviceChangedEventArgs.eventType)
        {
            case DeviceChangedEventType.Added:
                ActivateCurrentDevice(deviceChangedEventArgs.deviceIdentifier.DeviceType);
                break;
            case DeviceChangedEventType.Removed:
                ClearDeviceImagesForClass(deviceChangedEventArgs.deviceIdentifier.DeviceType, deviceChangedEventArgs.serialNumber);
                break;
        }
    }

    /// <summary>
    /// Each handler receives references to the target's lists, so all handlers of one type share
    /// and overwrite the same Image objects.
    /// </summary>
    private void SetupDataHandlers<T>(ProductGraphicsImageTargets graphicsDataHandler, List<ProductGraphicsDataHandler<T>> dataHandlers, SimDeviceType deviceType) where T : ProductGraphicsDeviceIdentifier
    {
        graphicsDataHandler.ClearAllGraphics();

        foreach(ProductGraphicsDataHandler<T> handler in dataHandlers)
        {
            handler.SetImageLists(graphicsDataHandler.productImages, graphicsDataHandler.ProductLEDImages, graphicsDataHandler.productBackgroundImages, graphicsDataHandler.productLogoImages, graphicsDataHandler.productLogoBottomImages);
            handler.SetDeviceType(deviceType);
        }
    }

    /// <summary>
    /// Scores each handler from 0 to 3. A matching class gives one point, a matching manufacturer
    /// adds a second only after the class matched, and a matching identifier adds a third, which
    /// stops the loop. Example: handler 0 matches the class only and scores 1, handler 1 matches
    /// class and manufacturer and scores 2, and no handler scores 3. Index 1 is then used and a
    /// best-match message is logged. On equal top scores IndexOf picks the lower index. If every
    /// score is 0, a message is logged and nothing is drawn.
    /// </summary>
    private static void UpdateProductGraphicsToFitDevice<T>(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, List<ProductGraphicsDataHandler<T>> dataHandler, T deviceIdentifier, bool deviceExpansionEnabled = false) where T : ProductGraphicsDeviceIdentifier
    {
        // The list must not be empty, because First throws on an empty list. For pedals this hides
        // every 3D model, and the chosen handler then turns its own model back on.
        DisableAllRenderersForType(dataHandler.First().deviceType);

        List<int> scoreList     = new List<int>();

        bool hasParticularMatch = false;
        ProductGraphicsDataHandler<T> bestMatch = null;
        
        for(int i = 0; i < dataHandler.Count; i++)
        {
            // bestMatch is overwritten on every pass, so after a break it holds the full match.
            // Without a break it is replaced below by the top-scoring index.
            bestMatch    = dataHandler[i];
            scoreList.Add(0);

            if(!bestMatch.deviceClass.Equals(deviceClass)) continue;
            scoreList[i]++;
            
            if(!bestMatch.deviceManufacturer.Equals(deviceManufacturer)) continue;
            scoreList[i]++;

            // The casts make the comparison use the != operator resolved for
            // ProductGraphicsDeviceIdentifier.
            if((ProductGraphicsDeviceIdentifier)deviceIdentifier != (ProductGraphicsDeviceIdentifier)bestMatch.deviceSpecificIdentifier) continue;
            scoreList[i]++;
            hasParticularMatch = true;
            break;
        }

        int highestScore = scoreList.Max();

        if(highestScore.Equals(0))
        {
            ErrorInformer.AddMessage("Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
            return;
        }

        if(!hasParticularMatch)
        {
            int bestMatchIndex = scoreList.IndexOf(highestScore);
            bestMatch = dataHandler[bestMatchIndex];
            ErrorInformer.AddMessage("Couldn't find graphics data handler fitting current device - Using best match");
        }
        
        // The expansion flag is stored without a redraw (false), so the handler draws exactly
        // once, on the next line, with the new state.
        bestMatch.SetExpansionState(deviceExpansionEnabled, false);
        bestMatch.UpdateGraphicsToFitHandler();
    }

    /// <summary>
    /// Steering wheels get no partial-match fallback and no expansion state. The first handler that
    /// matches class, manufacturer and identifier draws. If none matches, an error is logged and
    /// nothing is shown.
    /// </summary>
    private static void UpdateProductGraphicsToFitWheelDevice<T>(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, List<ProductGraphicsDataHandler<T>> dataHandler, ProductGraphicsSteeringWheelIdentifier wheelIdentifier) where T : ProductGraphicsDeviceIdentifier
    {
        DisableAllRenderersForType(SimDeviceType.SteeringWheel);

        foreach(ProductGraphicsDataHandler<T> identifier in dataHandler)
        {
            if(!identifier.deviceClass.Equals(deviceClass)) continue;
            if(!identifier.deviceManufacturer.Equals(deviceManufacturer)) continue;
            if((ProductGraphicsDeviceIdentifier)wheelIdentifier != (ProductGraphicsDeviceIdentifier)identifier.deviceSpecificIdentifier) continue;
            identifier.UpdateGraphicsToFitHandler();
            return;
        }
        
        ErrorInformer.AddErrorMessage("Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
    }

    /// <summary>
    /// Hides a type's images only when the removed device is the one on display, that is, when its
    /// serial equals the current device's serial. For the non-wheel types a missing current device
    /// gives null on the right, so clearing then needs a null serial. For the steering wheel a
    /// missing current wheel always clears.
    /// </summary>
    private static void ClearDeviceImagesForClass(SimDeviceType deviceType, string serialNumber)
    {
        switch(deviceType)
        {
            case SimDeviceType.SteeringWheel:
                SimSportsSteeringWheel currentWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();

                if(currentWheel == null || serialNumber == currentWheel.SerialNumber)
                {
                    Instance.steeringWheelImageTargets.ClearAllGraphics();
                }

                break;
            case SimDeviceType.Wheelbase:
                SimSportsWheelbase currentWheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();

                if(serialNumber == currentWheelbase?.SerialNumber)
                {
                    Instance.wheelbaseImageTargets.ClearAllGraphics();
                }

                break;
            case SimDeviceType.Pedal:
                SimSportsPedal currentPedal = MediatorPedalsMaster.CurrentPedal;

                if(serialNumber == currentPedal?.SerialNumber)
                {
                    Instance.pedalImageTargets.ClearAllGraphics();
                }

                break;
            case SimDeviceType.Handbrake:
                SimSportsHandbrake currentHandbrake = MediatorHandbrakeMaster.CurrentHandbrake;

                if(serialNumber == currentHandbrake?.SerialNumber)
                {
                    Instance.handbrakeImageTargets.ClearAllGraphics();
                }

                break;
            case SimDeviceType.GearShifter:
                SimSportsShifter currentShifter = MediatorShifterMaster.CurrentShifter;

                if(serialNumber == currentShifter?.SerialNumber)
                {
                    Instance.shifterImageTargets.ClearAllGraphics();
                }

                break;
        }
    }

    /// <summary>
    /// Acts for Pedal only; every other type falls through the switch. Pedal handlers with
    /// Use3DModel have their model deactivated, and a null model is reported and skipped. Handlers
    /// that draw 2D sprites are left alone.
    /// </summary>
    private static void DisableAllRenderersForType(SimDeviceType deviceType)
    {
        switch(deviceType)
        {
            case SimDeviceType.Pedal:
                foreach(ProductGraphicsDataHandler<ProductGraphicsPedalIdentifier> pedalIdentifier in Instance.pedalProductGraphicsDataHandlers)
                {
                    if(!pedalIdentifier.Use3DModel) continue;

                    if(pedalIdentifier.ModelObject3D != null)
                    {
                        pedalIdentifier.ModelObject3D.SetActive(false);
                    }
                    else
                    {
                        ErrorInformer.AddErrorMessage("Gameobject in ProductGraphicsHandler was null. Skipping");
                    }
                }
                
                break;
        }
    }

    /// <summary>
    /// Public entry that redraws one device type from the current device its mediator reports.
    /// Types not listed do nothing.
    /// </summary>
    public static void ActivateCurrentDevice(SimDeviceType identifier)
    {
        switch(identifier)
        {
            case SimDeviceType.Pedal:
                ActivatePedalDevice(MediatorPedalsMaster.CurrentPedal);
                break;
            case SimDeviceType.Wheelbase:
                ActivateWheelbaseDevice(WheelbaseDataMediator.GetCurrentSimSportsWheelbase());
                break;
            case SimDeviceType.SteeringWheel:
                ActivateWheelDevice(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel());
                break;
            case SimDeviceType.Handbrake:
                ActivateHandbrakeDevice(MediatorHandbrakeMaster.CurrentHandbrake);
                break;
            case SimDeviceType.GearShifter:
                ActivateShifterDevice(MediatorShifterMaster.CurrentShifter);
                break;
        }
    }

    /// <summary>
    /// A null pedal returns without a message. The pedal's ClutchConnected becomes the expansion
    /// flag, so a connected clutch selects the handler's WithExpansion sprites.
    /// </summary>
    private static void ActivatePedalDevice(SimSportsPedal simSportsPedal)
    {
        if(simSportsPedal == null) return;

        SimSportsPedalIdentifier identifier = simSportsPedal.GetPedalIdentifier();

        if(identifier == null)
        {
            ErrorInformer.AddErrorWithTrace("Something went wrong when trying to cast to pedal identifier. Identifier is null.");
            return;
        }

        SimDeviceClass identifierDeviceClass;
        SimDeviceManufacturer identifierSimManufacturer;

        // An override reports the device as Calvelin with the override's class. If the override
        // gives SimDeviceClass.None, the pedal's own class and manufacturer are used instead.
        if(MediatorPedalsMaster.ActivePedalsHaveOverrides())
        {
            identifierDeviceClass      = DeviceUpgradeMediator.FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
            identifierSimManufacturer  = SimDeviceManufacturer.Calvelin;

            if(identifierDeviceClass == SimDeviceClass.None)
            {
                identifierDeviceClass       = identifier.DeviceClass;
                identifierSimManufacturer   = identifier.DeviceManufacturer;
            }
        }
        else
        {
            identifierDeviceClass     = identifier.DeviceClass;
            identifierSimManufacturer = identifier.DeviceManufacturer;
        }

        ProductGraphicsPedalIdentifier pedalIdentifier = new ProductGraphicsPedalIdentifier(simSportsPedal);
        
        UpdateProductGraphicsToFitDevice(identifierDeviceClass, identifierSimManufacturer, Instance.pedalProductGraphicsDataHandlers, pedalIdentifier, simSportsPedal.ClutchConnected);
    }

    /// <summary>
    /// Expects a non-null wheelbase, because GetDeviceIdentifier is called on it without a check.
    /// Handlers are scored the same way as for pedals but always drawn without expansion.
    /// </summary>
    private static void ActivateWheelbaseDevice(SimSportsWheelbase wheelbase)
    {
        SimSportsDeviceIdentifier   identifier  = wheelbase.GetDeviceIdentifier();
        
        ProductGraphicsWheelbaseIdentifier wheelbaseIdentifier = new ProductGraphicsWheelbaseIdentifier(wheelbase);
        
        UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer, Instance.wheelbaseProductGraphicsDataHandlers, wheelbaseIdentifier);
    }

    /// <summary>
    /// Uses the exact-match path, so a wheel whose identifier matches no configured handler is left
    /// blank and an error is logged.
    /// </summary>
    private static void ActivateWheelDevice(SimSportsSteeringWheel steeringWheel)
    {
        if(steeringWheel == null)
        {
            ErrorInformer.AddErrorWithTrace("Steeringwheel is null. Graphics won't be set");
            return;
        }

        SimSportsSteeringWheelIdentifier identifier = steeringWheel.GetSteeringWheelIdentifier();

        ProductGraphicsSteeringWheelIdentifier steeringWheelIdentifier = new ProductGraphicsSteeringWheelIdentifier(steeringWheel);

        UpdateProductGraphicsToFitWheelDevice(identifier.DeviceClass, identifier.DeviceManufacturer, Instance.SteeringWheelProductGraphicsDataHandlers, steeringWheelIdentifier);
    }
    
    /// <summary>
    /// Handbrake and shifter follow the same steps. On null they report and stop; otherwise
    /// handlers are scored by the device's own class and manufacturer, with expansion off.
    /// </summary>
    private static void ActivateHandbrakeDevice(SimSportsHandbrake handbrake)
    {
        if(handbrake == null)
        {
            ErrorInformer.AddErrorWithTrace("Handbrake is null. Graphics won't be set");
            return;
        }

        SimSportsDeviceIdentifier identifier = handbrake.GetDeviceIdentifier();

        ProductGraphicsHandbrakeIdentifier handbrakeIdentifier = new ProductGraphicsHandbrakeIdentifier(handbrake);

        UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer, Instance.HandbrakeProductGraphicsDataHandlers, handbrakeIdentifier);
    }
    
    private static void ActivateShifterDevice(SimSportsShifter shifter)
    {
        if(shifter == null)
        {
            ErrorInformer.AddErrorWithTrace("Shifter is null. Graphics won't be set");
            return;
        }

        SimSportsDeviceIdentifier identifier = shifter.GetDeviceIdentifier();

        ProductGraphicsShifterIdentifier shifterIdentifier = new ProductGraphicsShifterIdentifier(shifter);

        UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer, Instance.ShifterProductGraphicsDataHandlers, shifterIdentifier);
    }
}
