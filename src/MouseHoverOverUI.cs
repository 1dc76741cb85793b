/*
 * Tracks whether the pointer is over this UI element, readable through IsMouseOver. It also raises
 * the static OnAnyMouseEnter and OnAnyMouseExit events, which are shared by every instance and
 * carry no sender.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseHoverOverUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool isMouseOver;

    public static event System.Action OnAnyMouseEnter;
    public static event System.Action OnAnyMouseExit;

    public bool IsMouseOver()
    {
        return isMouseOver;
    }

    #region IPointerEnterHandler, IPointerExitHandler

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
        OnAnyMouseEnter?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
        OnAnyMouseExit?.Invoke();
    }

    #endregion
}
