/*
 * Writes the current unit string for the configured setting into a text once at Start, using this
 * object's own text if none is assigned.
 */
using System.Resources;
using TMPro;
using UnityEngine;

public class DisplayUnitStringHandler : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private DisplayDefaultSettings unit;

    private void Start()
    {
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
            if (text == null)
            {
                return;
            }
        }
        
        text.text = MediatorDisplayLayout.GetCurrentStringForUnit(unit);
    }
}
