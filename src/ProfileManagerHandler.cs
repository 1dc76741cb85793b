using Display.Profile;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Using this to handle the profile manager handlers for display and led.
/// </summary>
public class ProfileManagerHandler : SingletonMonoBehaviour<ProfileManagerHandler>
{
    /// <summary>
    /// LEDProfile manager
    /// </summary>
    [SerializeField]
    private ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> _LED = new ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables>();
    /// <summary>
    /// Display profile manager
    /// </summary>
    [SerializeField]
    private ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables> _display = new ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables>();
    
    /// <summary>
    /// LED profile builder
    /// </summary>
    [SerializeField]
    private LEDEffectService _profileBuilderLED;
    /// <summary>
    /// Display profile builder
    /// </summary>
    [SerializeField]
    private DisplayLayoutService _profileBuilderDisplay;
    
    /// <summary>
    /// Static LED profilemanager getter.
    /// </summary>
    public static ProfileManager<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> LED => Instance._LED;
    /// <summary>
    /// Static display profilemanager getter
    /// </summary>
    public static ProfileManager<DisplayLayoutIdentifier, DefaultDisplaySerializables> Display => Instance._display;
    /// <summary>
    /// Static LED profile builder getter
    /// </summary>
    public static ProfileManagement.IProfileBuilder<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> ProfileBuilderLED => Instance._profileBuilderLED;
    /// <summary>
    /// Static display profile builder getter
    /// </summary>
    public static ProfileManagement.IProfileBuilder<DisplayLayoutIdentifier, DefaultDisplaySerializables> ProfileBuilderDisplay => Instance._profileBuilderDisplay;

    /// <summary>
    /// Since profilemanager is does not have monobehavior,
    /// we need to init it and pass the profile builder for the type.
    /// </summary>
    private void Awake()
    {
        // Managers are set up in Awake so profiles are loaded before other components' Start reads
        // them.
        _LED.Init(_profileBuilderLED);
        _display.Init(_profileBuilderDisplay);
    }

    /// <summary>
    /// Refreshes values that changed until next update.
    /// </summary>
    private void Update()
    {
        // Polled every frame; each Refresh only starts the change actions when something was
        // flagged.
        _LED.Refresh();
        _display.Refresh();
    }
}
