/*
 * Hides the pedal model whenever this panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPedalDebugHandler : MonoBehaviour
{
    [SerializeField]
    private ModelHandlerPedals pedalModelHandler;

    private void OnEnable()
    {
        pedalModelHandler.PedalModelSetActive(false);
    }
}
