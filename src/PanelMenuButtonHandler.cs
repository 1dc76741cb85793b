/*
 * Sets the hover line colour from a style when the pointer enters, but only if the button isn't
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PanelMenuButtonHandler : MonoBehaviour, IPointerEnterHandler
{
	[SerializeField] public ColorStyleNames lineActiveColor;
	[SerializeField] public ColorStyleNames lineHoverColor;
	[SerializeField] public ColorStyleNames transparentColor;

	[SerializeField] public Image lineActive;
	[SerializeField] public Image lineHover;

	[SerializeField] public bool selected;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!selected)
		{
			lineHover.color = ColorStyleUtil.Instance.GetColorFromStyle(lineHoverColor);
		}
	}

}
