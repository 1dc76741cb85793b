/*
 * A button click switches to the configured panel type. The Button comes from the inspector or
 * from this GameObject, and the component disables itself if there is none.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelSelect : MonoBehaviour
{
	[SerializeField]
	private PanelTypes panelType;

	protected void SelectPanel()
	{
		SceneHandlerHelper.ChangePanel(panelType);
	}
}

public class PanelSelectButton : PanelSelect
{
	[SerializeField]
	private Button button;

	private void OnEnable()
	{
		if (button == null)
		{
			button = this.gameObject.GetComponent<Button>();

			if (button == null)
			{
				this.enabled = false;
				return;
			}
		}

		// Added on every enable and removed again on disable.
		button.onClick.AddListener(new UnityEngine.Events.UnityAction(SelectPanel));
	}

	private void OnDisable()
	{
		if (button != null)
		{
			// A new delegate for the same method on the same instance compares equal, so this
			// removes the listener added in OnEnable.
			button.onClick.RemoveListener(new UnityEngine.Events.UnityAction(SelectPanel));
		}
	}
}
