/*
 * Drives one on-screen notification: it holds the graphics and texts to fill and a playlist per
 * notification state, and switches states by restarting the matching playlist and stopping every
 * other one. Awake runs Setup, which wires the END and ALTEND playlists so that finishing them
 * removes this notification from MediatorDisplayLayout's active list, while each Play call adds it
 * back. Callers fill it through SetColor, SetSprite and SetNotificationText, then move it between
 * states with Play or the initial, idle and resume helpers.
 */
using System.Collections.Generic;
using QuavaVex.Services;
using MyBox;
using Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using Color = UnityEngine.Color;

public class DisplayLayoutNotificationHandler : DisplayLayout
{
    [SerializeField] private List<UnityEngine.UI.Graphic> graphics;
    [SerializeField] private List<UnityEngine.UI.Graphic> graphicsNonTint;
    [SerializeField] private List<TMPro.TextMeshProUGUI> textDataNames;
    [SerializeField] private List<TMPro.TextMeshProUGUI> textDataValues;
    /// <summary>
    /// Each entry maps a state to the playlist Play restarts for it; if several entries share a
    /// key, all of them play together.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<LayoutNotificationStates, TweenPlaylistScripter>> tweenPlaylistScripters;
    [SerializeField] private List<GraphicsAutoColorBrightness> autoBrightness;
    
    [SerializeField] private LayoutNotificationStates initialState = LayoutNotificationStates.NONE; // set to NONE to not play initial state
    /// <summary>
    /// State PlayIdleState switches to; the per-frame bool check uses it while a higher-priority
    /// notification of the same type is shown.
    /// </summary>
    [SerializeField] private LayoutNotificationStates idleState = LayoutNotificationStates.NONE;
    [SerializeField] private LayoutNotificationStates resumeState = LayoutNotificationStates.NONE;
    public DisplayNotificationType type { get; private set; }
    public int priority = 100; // higher number == higher priority

    /// <summary>
    /// Last state passed to Play; the guards in Play and the three state helpers compare against
    /// it, and the per-frame bool check reads it to decide when to replay the initial state.
    /// </summary>
    public LayoutNotificationStates currentState = LayoutNotificationStates.NONE;
    
    [SerializeField] private string notificationID;
    /// <summary>
    /// Static counter shared by every instance, so each notification gets a distinct number in
    /// creation order: the first Awake yields "0", the next "1".
    /// </summary>
    static int nextID;
    
    private Coroutine topTextRoutine = null;
    private Coroutine centerTextRoutine = null;

    private void Awake()
    {
        // Setup runs in Awake, before Start, so the END and ALTEND callbacks are wired before the
        // initial state can play.
        Setup();
        notificationID = nextID.ToString();
        nextID++;
    }

    private void Start()
    {
        if (initialState != LayoutNotificationStates.NONE)
        {
            PlayInitialState();
        }
    }

    public virtual void Setup()
    {
        foreach (var playlist in tweenPlaylistScripters) // set up all child elements and make available to animate in/out
        {
            if (playlist != null)
            {
                playlist.Val.Setup();
                // Finishing the END or ALTEND playlist removes this notification from the active
                // list that Play added it to.
                if (playlist.Key == LayoutNotificationStates.END)
                {
                    playlist.Val.SetEndPlaybackAction(EndPlaybackAction);
                }

                if (playlist.Key == LayoutNotificationStates.ALTEND)
                {
                    playlist.Val.SetAltEndPlayBackAction(AltEndPlayBackAction);
                }
            }
        }
    }

    public void PlayInitialState() // set toggling states
    {
        // Returning early keeps a notification already in this state from restarting its animation
        // each time the state is requested again.
        if(currentState == initialState)
            return;
        
        Play(initialState);
    }
    public void PlayIdleState()
    {
        if(currentState == idleState)
            return;
        Play(idleState);
    }
    public void PlayResumeState()
    {
        if(currentState == resumeState)
            return;

        Play(resumeState);
    }

    public void SetNotificationText(GameDataIdentifier identifier)
    {
        var dataName = GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(identifier);
        var dataValue = GameDataMediator.GetGameDataString(identifier);

        SetNotificationText(dataName, dataValue);
    }
    /// <summary>
    /// An empty or null name or value hides every text object of that kind instead of showing blank
    /// text; otherwise each is shown and filled.
    /// </summary>
    public void SetNotificationText(string dataName, string dataValue = "")
    {
        foreach(var text in textDataNames)
        {
            if(dataName.IsNullOrEmpty())
            {
                text.gameObject.SetActive(false);
            }
            else
            {
                text.gameObject.SetActive(true);
                text.text=dataName;
            }
        }
        
        foreach(var text in textDataValues)
        {
            if(dataValue.IsNullOrEmpty())
            {
                text.gameObject.SetActive(false);
            }
            else
            {
                text.gameObject.SetActive(true);
                text.text=dataValue;
            }
        }
    }

    /// <summary>
    /// Tints every tinted graphic and hands the same color to each auto-brightness component; null
    /// entries are skipped.
    /// </summary>
    public void SetColor(Color color)
    {
        foreach (var graphic in graphics)
        {
            if (graphic != null)
            {
                graphic.color = color;
            }
        }

        foreach (var graphic in autoBrightness)
        {
            if (graphic != null)
            {
                graphic.UpdateAutoColor(color);
            }
        }
    }

    public void SetSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            return;
        }

        // Only images without their own sprite receive the override, so graphics with an authored
        // sprite keep it; a null sprite leaves all images unchanged.
        foreach (UnityEngine.UI.Image graphic in graphics)
        {
            if (graphic.sprite == null)
            {
                graphic.overrideSprite = sprite;
            }
        }
    }
    
    public void SetNonTintedSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            return;
        }

        foreach (UnityEngine.UI.Image graphic in graphicsNonTint)
        {
            if (graphic.sprite == null)
            {
                graphic.overrideSprite = sprite;
                // Same rule as SetSprite, but the color is reset to white so the image shows the
                // sprite's own colors rather than a tint from SetColor.
                graphic.color = Color.white;
            }
            
        }
    }
    public void Play(LayoutNotificationStates state, bool forcePlay = false)
    {
        bool stateChanged = false;
        
        if (currentState == state && !forcePlay) // skip trigger initial state if this is the current state
        {
            return;
        }

        // The state and the active-list entry are set before the playlists run, so even a state
        // with no matching playlist is recorded and registered.
        currentState = state;
        MediatorDisplayLayout.AddToCurrentlyActiveNotifications(this);
        
        foreach (var playlist in tweenPlaylistScripters)
        {
            // The matching playlist restarts from its beginning while every other state's playlist
            // is stopped, so only one state animates at a time.
            if (state == playlist.Key)
            {
                playlist.Val.PlayFromBeginning();
                stateChanged = true;
            }
            else
            {
                playlist.Val.Stop();
            }
        }

        // Reached when no playlist has this state as key; for example Play(NONE) on a notification
        // with no NONE entry logs this error.
        if (!stateChanged)
        {
            ErrorInformer.AddErrorMessage("Couldn't find display notification playlist for state " + state +". Did you forget to add it?");
        }
    }

    /// <summary>
    /// Both end callbacks take the notification out of the mediator's active list once their
    /// playlist finishes.
    /// </summary>
    private void EndPlaybackAction()
    {
        MediatorDisplayLayout.RemoveFromCurrentlyActiveNotifications(this);
    }
    
    private void AltEndPlayBackAction()
    {
        MediatorDisplayLayout.RemoveFromCurrentlyActiveNotifications(this);
    }

    [SerializeField] private List<TweenPlaylist> demo;

    public void PlayDemo()
    {
        // Any null entry aborts the demo before any playlist is changed.
        for (int i = 0; i < demo.Count; i++)
        {
            if (demo[i] == null)
            {
                ErrorInformer.AddErrorMessage("Can't build and play display notification demo. Does the list contain empty entries? Or is it not populated?");
                return;
            }
        }
        
        foreach (var playlist in tweenPlaylistScripters)
        {
            // End playback actions are switched off on every state playlist before the demo chain
            // is built.
            playlist.Val.playEndPlaybackActions = false;
        }
        
        for (int i = 1; i < demo.Count; i++)  //this will chain the defined playlist(0 = spawn) to the next playlist(1) as the final playback action)
        {
            // With three entries, demo[0] ends by playing demo[1], demo[1] ends by playing
            // demo[2], and demo[2] keeps whatever end action it already had.
            demo[i - 1].SetEndPlaybackAction(demo[i].Play);
        }
        demo[0].Play();
    }

    /// <summary>
    /// Unlike SetNotificationText, assigns both strings without showing or hiding any text object,
    /// so empty strings leave blank but visible texts.
    /// </summary>
    public void SetText(string dataName, string dataValue)
    {
        
        foreach(var text in textDataNames)
        {
            text.text = dataName;
        }
        foreach(var text in textDataValues)
        {
            text.text = dataValue;
        }
    }
}
