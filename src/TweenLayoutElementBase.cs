/*
 * Base component for layout elements bound to one game data identifier. Start calls Setup once and
 * Update calls DataUpdated every frame, for subclasses to override.
 */
using UnityEngine;

using MyBox;

using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class TweenLayoutElementBase : MonoBehaviour
{
    [SearchableEnum]
    [SerializeField]
    protected GameDataWrapper.GameDataIdentifier data;

    protected virtual void DataUpdated()
    {
        // Without an override, this error is logged on every frame.
        Debug.LogError("Display Layout Element base data updated implementation called. Did you forget to override?");
    }

    protected virtual void Setup()
    {

    }

    /// <summary>
    /// The default only logs a warning and leaves the element's color unchanged.
    /// </summary>
    public virtual void SetColor(Color color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
    }

    // Start is called before the first frame update
    void Start()
    {
        Setup();
    }

    // Update is called once per frame
    void Update()
    {
        DataUpdated();
    }


}
