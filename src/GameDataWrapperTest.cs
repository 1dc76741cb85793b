/*
 * Builds a debug page that lists every game data value known to GameDataMediator, grouped by type,
 * and keeps the values current every frame. OnEnable calls GeneratePage, which destroys the
 * earlier row objects, clears both row collections and instantiates a header, one row per
 * identifier and a spacer for the String, Float, Bool and Time handler dictionaries, then an Event
 * section. It then subscribes to GameDataEvent, and OnDisable unsubscribes. Update rewrites each
 * typed row's value text from the mediator and recolours the event rows. Event rows briefly turn
 * red when a matching event arrives, Bool rows can be clicked to flip their value, and the toggle
 * writes GlobalData.GenerateData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Humanizer;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameDataWrapperTest : MonoBehaviour
{
    public GameObject GridLayout;
    public GameObject textTemplate;
    /// <summary>
    /// Every row shown on the page, in creation order; header, spacer and event rows have DataType
    /// Unknown so Update skips them.
    /// </summary>
    private List<TextAndGameIdentifier> TextAndGameIdentifiers = new();
    /// <summary>
    /// Row GameObjects, kept so GeneratePage can destroy them before building a new page.
    /// </summary>
    private List<GameObject> textAndGameIdentifierObjects = new();

    public ToggleButtonHandler toggle;

    /// <summary>
    /// Links a row's label and value texts to the identifier and type used to fetch its value, and
    /// holds the timing state for the event flash.
    /// </summary>
    class TextAndGameIdentifier
    {
        public TMP_Text TextId;
        public TMP_Text TextData;
        public GameDataIdentifier ID;
        public GameDataType DataType;
        /// <summary>
        /// An event only flashes this row when its DriverId equals this value; rows are created
        /// with the default of -1.
        /// </summary>
        public int driverId = -1;
        public Color eventColor = Color.red;
        public float timeShowColor = 3.0f;
        /// <summary>
        /// Starts at -5 so that on the first frame Time.time - (-5) is at least 5, which is more
        /// than the default 3 s, and the row starts white.
        /// </summary>
        public float timeEventTriggeredLast = -5.0f;
        private bool setTimeNextFrame = false;

        /// <summary>
        /// Only sets a flag; the timestamp is read in the next UpdateColor call, which runs from
        /// Update.
        /// </summary>
        public void SetTriggerTime()
        {
            setTimeNextFrame = true;
        }

        public void UpdateColor()
        {
            if (setTimeNextFrame)
            {
                timeEventTriggeredLast = Time.time;
                setTimeNextFrame = false;
            }
            // Example: triggered at 10.0 s, at 12.5 s the gap is 2.5 ≤ 3 and the text stays red;
            // at 13.1 s the gap is 3.1 > 3 and it turns white.
            if (Time.time - timeEventTriggeredLast > timeShowColor)
            {
                TextData.color = Color.white;
                return;
            }
            TextData.color = eventColor;
        }
    }
    
    // Start is called before the first frame update
    private void Start()
    {
        // Toggling the button only stores the new state in GlobalData.GenerateData through
        // OnToggleClick.
        toggle.AddToToggleButtonDelegate(OnToggleClick);
        if (!GlobalData.IsASimRunning)
        {
            toggle.SetButtonState(true, false);
        }
    }

    // Generate a page with buttons for each of the game data settings to generate
    private void GeneratePage()
    {
        // Delete existing pages
        foreach (var item in textAndGameIdentifierObjects)
        {
            Destroy(item);
        }
        
        // Both collections are cleared so that Update no longer touches destroyed rows, and so
        // that Dictionary.Add in CreateEventTextAndGameIdentifiers does not throw on keys left
        // over from the previous page.
        EventTextAndGameIdentifiers.Clear();
        TextAndGameIdentifiers.Clear();

        // Sections appear in call order: String, Float, Bool, Time, then Event.
        CreateTextAndGameIdentifiers<GameDataHandlerString>(GameDataType.String, GameDataMediator.Instance.DictStringHandlers);
        CreateTextAndGameIdentifiers<GameDataHandlerFloat>(GameDataType.Float, GameDataMediator.Instance.DictFloatHandlers); 
        // Only the Bool section gets clickable rows; a click passes the row's identifier to
        // FlipBoolGameData.
        CreateTextAndGameIdentifiers<GameDataHandlerBool>(GameDataType.Bool, GameDataMediator.Instance.DictBoolHandlers, true, FlipBoolGameData);
        CreateTextAndGameIdentifiers<GameDataHandlerTime>(GameDataType.Time, GameDataMediator.Instance.DictTimeHandlers);

        CreateEventTextAndGameIdentifiers();
        // GeneratePage is only called from OnEnable, so each subscription here is matched by the
        // removal in OnDisable.
        GameDataMediator.GameDataEvent += OnGameDataEvent;
    }
    
    // Update is called once per frame
    void Update()
    {
        foreach (var text in TextAndGameIdentifiers)
        {
            if (text.DataType == GameDataType.Unknown)
            {
                continue;
            }
            // A null result is shown as empty text.
            text.TextData.text = GetStringFromGameData(text) ?? "";
        }

        foreach (var pair in EventTextAndGameIdentifiers.Values)
        {
            // Recolouring every frame lets a flash return to white after timeShowColor even when
            // no further events arrive.
            pair.UpdateColor();
        }
    }

    private void OnEnable()
    {
        GeneratePage();
        if (!GlobalData.IsASimRunning)
        {
            toggle.SetButtonState(GlobalData.GenerateData, true);
        }
    }

    private void OnDisable()
    {
        GameDataMediator.GameDataEvent -= OnGameDataEvent;
    }

    private void OnGameDataEvent(object sender, GameDataEventArgs e)
    {
        // Events for identifiers that have no event row are ignored.
        if (!EventTextAndGameIdentifiers.TryGetValue(e.Id, out var textAndGameIdentifier))
        {
            return;
        }
        // Rows are created with driverId -1, so only events that carry DriverId -1 cause a flash.
        if (textAndGameIdentifier.driverId != e.DriverId)
        {
            return;
        }

        textAndGameIdentifier.SetTriggerTime();
    }

    /// <summary>
    /// The template must have at least two TMP_Text components in its hierarchy: the first one
    /// found is the label and the second is the value. It also needs a Button if useButton is true.
    /// </summary>
    private TextAndGameIdentifier CreateTextAndGameIdentifierGameObject(GameDataType type, GameDataIdentifier id, string idText, string dataText, bool boldAndUnderlineText = false, bool useButton = false, Action<GameDataIdentifier> buttonAction = null)
    {
        // Create pager from template
        GameObject newGameIdentifierObject = Instantiate(textTemplate, GridLayout.transform);

        // Get handles to the two text objects
        TMP_Text textId = newGameIdentifierObject.GetComponentsInChildren<TMP_Text>()[0];
        TMP_Text textData = newGameIdentifierObject.GetComponentsInChildren<TMP_Text>()[1];
        Button button = newGameIdentifierObject.GetComponent<Button>();

        var textAndGameId = new TextAndGameIdentifier
        {
            ID = id,
            TextId = textId,
            TextData = textData,
            DataType = type
        };

        // Set stuff
        if (boldAndUnderlineText)
        {
            textId.fontStyle = FontStyles.Bold | FontStyles.Underline;
            textData.fontStyle = FontStyles.Bold | FontStyles.Underline;
        }
        textId.text = idText;
        textData.text = dataText;

        // Activated explicitly because Instantiate copies the template's active state.
        newGameIdentifierObject.gameObject.SetActive(true);

        if (useButton)
        {
            button.enabled = true;
            // The lambda captures this row's id, so each button acts on its own identifier.
            button.onClick.AddListener(() => buttonAction(id));
        }

        textAndGameIdentifierObjects.Add(newGameIdentifierObject);

        return textAndGameId;
    }

    /// <summary>
    /// Adds a bold header, one row per dictionary key in name order and an empty spacer. The header
    /// and spacer use DataType Unknown, so Update never overwrites their text.
    /// </summary>
    private void CreateTextAndGameIdentifiers<T>(GameDataType type, Dictionary<GameDataIdentifier, T> dictionary, bool useButton = false, Action<GameDataIdentifier> buttonAction = null) where T : GameDataHandler
    {
        // Append type to list
        TextAndGameIdentifier textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, "Game Data Type:               .", type.ToString().Humanize(), true);
        TextAndGameIdentifiers.Add(textAndGameIdentifier);
        // Create objects and sort
        List<TextAndGameIdentifier> localTextAndGameIdentifiers = new List<TextAndGameIdentifier>();
        
        List<KeyValuePair<GameDataIdentifier, T>> sortedData = dictionary.ToList();
        // Sorts by enum name using an ordinal, case-insensitive comparison, so keys run A to Z
        // whatever their casing.
        sortedData.Sort((x, y) => string.Compare(x.Key.ToString(), y.Key.ToString(), StringComparison.OrdinalIgnoreCase));
        // Create gui for all data in the dictionary
        foreach (KeyValuePair<GameDataIdentifier, T> keyValuePair in sortedData)
        {
            textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(type, keyValuePair.Key, keyValuePair.Key.Humanize() + ":", string.Empty, false, useButton, buttonAction);
            localTextAndGameIdentifiers.Add(textAndGameIdentifier);
        }
        TextAndGameIdentifiers.AddRange(localTextAndGameIdentifiers);
        textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, string.Empty, string.Empty);
        TextAndGameIdentifiers.Add(textAndGameIdentifier);
    }

    private void CreateEventTextAndGameIdentifiers()
    {
        TextAndGameIdentifier textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, GameDataIdentifier.Gear, "Game Data Type:               .", "Event", true); 
        TextAndGameIdentifiers.Add(textAndGameIdentifier);

        var ids = GameDataMediator.EventCompatibleIdentifiers;
        // Sorts the returned list in place by the enums' underlying values, unlike the other
        // sections, which are ordered by name.
        ids.Sort();
        foreach (var id in ids)
        {
            // These rows use DataType Unknown, so their "TEST" text is never rewritten and only
            // their colour changes.
            textAndGameIdentifier = CreateTextAndGameIdentifierGameObject(GameDataType.Unknown, id, id.Humanize() + ":",
                "TEST");
            TextAndGameIdentifiers.Add(textAndGameIdentifier);
            // Dictionary.Add throws if the identifier list contains the same identifier twice.
            EventTextAndGameIdentifiers.Add(id, textAndGameIdentifier);
        }
    }

    /// <summary>
    /// Picks a mediator getter by the row's type. Double and Int values are read through the string
    /// getter, and any other type gives an empty string.
    /// </summary>
    private string GetStringFromGameData(TextAndGameIdentifier textAndGameIdentifier)
    {
        switch (textAndGameIdentifier.DataType)
        {
            case GameDataType.Float:
                // The invariant culture always uses '.' as the decimal separator, so 0.5 shows as
                // "0.5" and not "0,5".
                return GameDataMediator.GetGameDataFloat(textAndGameIdentifier.ID).ToString(CultureInfo.InvariantCulture);
            case GameDataType.String:
                return GameDataMediator.GetGameDataString(textAndGameIdentifier.ID);
            case GameDataType.Bool:
                return GameDataMediator.GetGameDataBool(textAndGameIdentifier.ID).ToString();
            case GameDataType.Time:
                return GameDataMediator.GetGameDataTime(textAndGameIdentifier.ID).ToString();
            case GameDataType.Double:
                return GameDataMediator.GetGameDataString(textAndGameIdentifier.ID);
            case GameDataType.Int:
                return GameDataMediator.GetGameDataString(textAndGameIdentifier.ID);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Event rows keyed by identifier, used for the lookup in OnGameDataEvent and for recolouring
    /// in Update.
    /// </summary>
    private Dictionary<GameDataIdentifier, TextAndGameIdentifier> EventTextAndGameIdentifiers = new();

    private void OnToggleClick(bool state)
    {
        GlobalData.GenerateData = state;
    }
    
    private void FlipBoolGameData(GameDataIdentifier id)
    {
        GameDataMediator.FlipGameDataBool(id);
    }
}
