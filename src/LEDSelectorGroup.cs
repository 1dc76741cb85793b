/*
 * Builds and drives a grid of LED selector buttons, each a LEDSelectorHandler created from a
 * prefab under this object. RebuildSelectors destroys the old children, creates new ones with a
 * left/center/right variant based on their column, then reapplies the interactable state and any
 * stored group callbacks. The group turns each selector's click and color-changed events into
 * (color, index) callbacks, with the optional off selector reported as index -1. Selection can be
 * set by index, instance or matching color, and color-based selection goes through a coroutine
 * that re-selects once the group is active in the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVex.Services;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LEDSelectorGroup : MonoBehaviour
{
    public int numberOfSelectors = 3;
    public int numberOfSelectorsPerLine = 100;
    /// <summary>
    /// Counts used by the last build, compared with the public fields in
    /// CheckNumberOfSelectorsChanged so that editing them in test mode triggers a rebuild.
    /// </summary>
    private int numberOfSelectorsCurrent;
    private int numberOfSelectorsPerLineCurrent = 100;

    [SerializeField] private List<LEDSelectorHandler> ledSelectors = new List<LEDSelectorHandler>();

    [SerializeField] private LEDSelectorHandler offSelector;

    [SerializeField] private GameObject selectorHandlerPrefab;

    [SerializeField] private GridLayoutGroup layoutGroup;

    /// <summary>
    /// When set, every created selector gets singleType and the column-based left/center/right
    /// choice is skipped.
    /// </summary>
    public bool useOnlyOneLEDSelectorType;
    public LEDSelectorVariantType singleType;

    public bool useStairSteppingOnRow;
    public int stairSteppingPixelsPerStep = 1;

    public bool deselectOnEnable;
    
    public bool rebuildOnStart = true;
    public bool createLEDSelectorGroup = true;

    /// <summary>
    /// Gates every Select method, and when true at build time it also makes each click toggle that
    /// selector's own selection.
    /// </summary>
    [SerializeField]
    private bool groupSelectable;
    public bool isLedSelectorGroupInteractable = true;

    [SerializeField]
    private bool testScenario;
    [SerializeField] private Image testImage;
    [SerializeField] private TextMeshProUGUI testText;

    [SerializeField] private LEDSelectorGroup selectableGroupTest;

    private void Start()
    {
        if(rebuildOnStart)
        RebuildSelectors();
    }

    private void OnEnable()
    {
        if (deselectOnEnable)
            DeselectAllSelectors();
    }

    private void Update()
    {
        if(testScenario)
            CheckNumberOfSelectorsChanged();
    }

    private void DestroyChildren()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        
        ledSelectors.Clear();
    }
    
    /// <summary>
    /// The new handlers start with empty action lists, so the stored group callbacks must be
    /// registered again after CreateSelectors; the interactable state is reapplied for the same
    /// reason.
    /// </summary>
    public void RebuildSelectors()
    {
        DestroyChildren();
        CreateSelectors();
        SetGroupInteractableState(isLedSelectorGroupInteractable);
        SetupGroupSelectorActionsIfExists();
        SetupGroupColorChangedActionsIfExists();
    }

    private void CreateSelectors()
    {
        layoutGroup.enabled = true;
        
        for (var i = 0; i < numberOfSelectors; i++)
        {
            // Instantiating with world position kept can change the local scale under a scaled
            // parent, so it is reset to one and the cell matches the grid's scale.
            var handlerObject = Instantiate(selectorHandlerPrefab, transform, true);
            handlerObject.GetComponent<RectTransform>().localScale = Vector3.one;

            var newHandler = handlerObject.GetComponent<LEDSelectorHandler>();

            // Half the line length uses integer division. With 5 per line, half is 2: columns 0
            // and 1 are LEFT, column 2 is CENTER, and columns 3 and 4 are RIGHT. With the default
            // of 100 and 3 selectors, all three are LEFT. The value must be positive because it is
            // also the modulo divisor.
            if (useOnlyOneLEDSelectorType)
            {
                SetSelectorTypeOnSelector(newHandler, singleType);
            }
            
            else if (numberOfSelectorsPerLine / 2 < (i%numberOfSelectorsPerLine))
            {
                SetSelectorTypeOnSelector(newHandler, LEDSelectorVariantType.RIGHT);
            }
            else if (numberOfSelectorsPerLine / 2 > (i%numberOfSelectorsPerLine))
            {
                SetSelectorTypeOnSelector(newHandler, LEDSelectorVariantType.LEFT);
            }
            else
            {
                SetSelectorTypeOnSelector(newHandler, LEDSelectorVariantType.CENTER);
            }

            // The offset counts over the whole build, not per row, and it is added to the
            // content's world position. With a step of 1, selector 3 moves down by 3.
            if (useStairSteppingOnRow)
            {
                newHandler.SetLEDSelectorContentOffset(0f, stairSteppingPixelsPerStep * (-i));
            }

            ledSelectors.Add(newHandler);
            
            // The handler stays in the list and keeps its component, but its visual children are
            // removed.
            if (!createLEDSelectorGroup)
            {
                foreach (Transform child in newHandler.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        // The grid wraps after numberOfSelectorsPerLine cells, matching the columns used for the
        // variant choice above.
        layoutGroup.constraintCount = numberOfSelectorsPerLine;
        numberOfSelectorsCurrent = numberOfSelectors;
        numberOfSelectorsPerLineCurrent = numberOfSelectorsPerLine;

        if (groupSelectable)
            AddDummyActionsToSelectors();
        
        if(testScenario)
            TestScenario();
    }

    /// <summary>
    /// Each click toggles the clicked selector's own selection. The index is looked up when the
    /// click happens, not when the action is registered.
    /// </summary>
    private void AddDummyActionsToSelectors()
    {
        foreach (var selector in ledSelectors)
        {
            selector.AddSelectorClickAction(color =>
            {
                SelectLEDSelectorWithIndex(ledSelectors.IndexOf(selector), !selector.Selected);
            });
        }
            
    }
    
    private void SetSelectorTypeOnSelector(LEDSelectorHandler handler, LEDSelectorVariantType selectorType)
    {
        handler.SetSelectorType(selectorType);
    }

    private void CheckNumberOfSelectorsChanged()
    {
        if (numberOfSelectorsCurrent != numberOfSelectors || numberOfSelectorsPerLine != numberOfSelectorsPerLineCurrent)
        {
            RebuildSelectors();
        }
    }

    /// <summary>
    /// Holds only the most recently started selection coroutine, so the next color selection can
    /// stop it.
    /// </summary>
    private Coroutine currentSelectionCoroutine;

    private System.Action<Color, int> currentSelectorAction;

    public void AddSelectorActionToGroup(System.Action<Color, int> action)
    {
        currentSelectorAction = action;
        SetupGroupSelectorActionsIfExists();
    }

    private System.Action<Color, int> currentColorAction;

    public void AddColorChangedActionToGroup(System.Action<Color, int> action)
    {
        currentColorAction = action;
        SetupGroupColorChangedActionsIfExists();
    }

    /// <summary>
    /// The wrappers read currentSelectorAction when they run, so replacing the action through
    /// AddSelectorActionToGroup also redirects wrappers registered earlier. Clicks on the off
    /// selector report index -1.
    /// </summary>
    private void SetupGroupSelectorActionsIfExists()
    {
        if (currentSelectorAction == null)
            return;

        foreach (var selector in ledSelectors)
        {
            System.Action<Color> action = color =>
            {
                var index = ledSelectors.IndexOf(selector);
                currentSelectorAction.Invoke(color, index);
            };
            selector.AddSelectorClickAction(action);
        }

        if (offSelector != null)
        {
            offSelector.AddSelectorClickAction(color =>
            {
                currentSelectorAction.Invoke(color, -1);
            });
        }
    }
    
    private void SetupGroupColorChangedActionsIfExists()
    {
        if (currentColorAction == null)
            return;

        foreach (var selector in ledSelectors)
        {
            System.Action<Color> action = color =>
            {
                var index = ledSelectors.IndexOf(selector);
                currentColorAction.Invoke(color, index);
            };
            selector.AddSelectorOnColorChangedAction(action);
        }
    }

    /// <summary>
    /// Only the targeted selector changes, and others stay selected. Index -1 means the off
    /// selector when one is assigned.
    /// </summary>
    public void SelectLEDSelectorWithIndex(int index, bool selected)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }

        if (index == -1 && offSelector != null)
        {
            offSelector.Selected = selected;
        }
        else
        {
            ledSelectors[index].Selected = selected;
        }
        
        ErrorInformer.AddMessage("LED Selector group" + gameObject.name + " selection changed. Index: " + index);
    }

    public void SelectLEDSelectorsWithColor(Color color, bool nextFrame = true)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }

        // Stopping the previous coroutine keeps a delayed re-select from overriding this newer
        // request.
        if (currentSelectionCoroutine != null)
        {
            CoroutineHandler.StopCoroutineExternal(currentSelectionCoroutine);
        }
        
        // Black or clear selects the off selector only when it exists and the group is active.
        // Otherwise the color falls through to the per-selector match below.
        if (color == Color.black || color == Color.clear)
        {
            if (offSelector != null && gameObject.activeInHierarchy)
            {
                currentSelectionCoroutine = CoroutineHandler.StartCoroutineExternal(SelectLEDSelectorSelected1Frame(-1));
                return;
            }
        }
        
        // Each selector whose color lies within 0.01 of the requested color starts its own
        // coroutine, so several can end up selected, and only the last handle is kept.
        for (var i = 0; i < ledSelectors.Count; i++)
        {
            if (ColorCompareUtil.CompareColor(ledSelectors[i].GetCurrentColor(), color, 0.01f))
            {
                currentSelectionCoroutine = CoroutineHandler.StartCoroutineExternal(SelectLEDSelectorSelected1Frame(i));
            }
        }
    }

    /// <summary>
    /// Selects right away, then waits until the group is active in the hierarchy and selects again.
    /// The Selected setter's visual update then runs while the object is active.
    /// </summary>
    private IEnumerator SelectLEDSelectorSelected1Frame(int index)
    {
        if (index == -1)
        {
            offSelector.Selected = true;

            while (!gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }
            
            offSelector.Selected = true;
        }

        else
        {
            ledSelectors[index].Selected = true;
            while (!gameObject.activeInHierarchy)
            {
                yield return new WaitForEndOfFrame();
            }
            ledSelectors[index].Selected = true;
        }

        // Clearing the handle marks that no selection is pending.
        currentSelectionCoroutine = null;
    }
    
    public void SelectLEDSelectorWithInstance(LEDSelectorHandler selector, bool selected)
    {
        if (!groupSelectable)
        {
            ErrorInformer.AddErrorMessage("You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }

        selector.Selected = selected;
    }

    /// <summary>
    /// Only selectors whose own Selected flag is set change, and each one fires its color-changed
    /// actions.
    /// </summary>
    public void SetColorOnSelectedLEDSelectors(Color color)
    {
        foreach (var selector in ledSelectors)
        {
            selector.SetColorIfSelected(color);
        }
    }

    /// <summary>
    /// noUpdate is false, so every selector fires its color-changed actions.
    /// </summary>
    public void SetColorOnAllLEDSelectors(Color color)
    {
        foreach (var selector in ledSelectors)
        {
            selector.SetColor(color, false);
        }
    }

    public void SetLEDSelectorColor(Color color, LEDSelectorHandler ledSelectorHandler, bool noUpdate = false)
    {
        ledSelectorHandler.SetColor(color, noUpdate);
    }

    public void SetLEDSelectorColorWithIndex(Color color, int index, bool noUpdate = false)
    {
        if (index < 0 || index >= ledSelectors.Count || ledSelectors[index] == null)
        {
            ErrorInformer.AddErrorMessage("Attempted to set LED Selector color with invalid index.");
            return;
        }
        
        SetLEDSelectorColor(color, ledSelectors[index], noUpdate);
    }

    /// <summary>
    /// Colors map to selectors in list order. With 5 colors and 3 selectors, the first 3 are set
    /// and the error is reported on the fourth. Fewer colors leave the remaining selectors
    /// unchanged.
    /// </summary>
    public void SetMultipleLEDSelectorColorsWithColorList(List<Color> colors)
    {
        var currentSelectorNumber = 0;
        foreach (var color in colors)
        {
            if (currentSelectorNumber >= ledSelectors.Count)
            {
                ErrorInformer.AddErrorMessage("Attempted to add a list of colors bigger than the amount of LED Selectors: " + ledSelectors.Count + ", the amount of colors is: " + colors.Count + " returning. Only colors within the range have been added.");
                return;
            }
            SetLEDSelectorColor(color, ledSelectors[currentSelectorNumber]);
            currentSelectorNumber++;
        }
    }

    public void SetGroupInteractableState(bool state)
    {
        foreach (var selector in ledSelectors)
        {
            selector.SetInteractableState(state);
        }
    }

    public List<LEDSelectorHandler> GetLEDSelectorHandlers()
    {
        // Returns the live list, which RebuildSelectors clears and refills.
        return ledSelectors;
    }

    public void DeselectAllSelectors()
    {
        foreach (var selector in ledSelectors)
        {
            selector.Selected = false;
        }

        if (offSelector != null)
        {
            offSelector.Selected = false;
        }
    }

    public List<LEDSelectorHandler> GetAllSelectedHandlers()
    {
        var selectedHandlers = new List<LEDSelectorHandler>();
        foreach (var selector in ledSelectors)
        {
            if (selector.Selected)
                selectedHandlers.Add(selector);
        }
        
        // The off selector, when selected, is added last.
        if (offSelector != null && offSelector.Selected)
            selectedHandlers.Add(offSelector);

        return selectedHandlers;
    }

    /// <summary>
    /// Gives every selector a random color. If the group is not selectable, clicks update the test
    /// image and text and push the color to the other group's selected selectors. Otherwise, color
    /// changes append their index to the test text.
    /// </summary>
    private void TestScenario()
    {
        foreach (var ledSelectorHandler in ledSelectors)
        {
            ledSelectorHandler.TestScenario();
        }
        
        if (!groupSelectable)
        {

            AddSelectorActionToGroup((color, index) =>
            {
                if (testImage != null)
                {
                    testImage.color = color;
                }

                if (testText != null)
                {
                    testText.text = index.ToString();
                }

                if (!groupSelectable)
                {
                    selectableGroupTest.SetColorOnSelectedLEDSelectors(color);
                }
            });

            return;
        }

        AddColorChangedActionToGroup((color, index) =>
        {
            if (testImage != null)
            {
                testImage.color = color;
            }

            if (testText != null)
            {
                testText.text += " " + index.ToString();
            }
        });
    }
}
