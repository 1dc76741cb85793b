/*
 * Keeps an array of panel buttons, toggles one on and the rest off, and hides the buttons before
 * startIndex while showing the one at startIndex.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelMenuHandler : MonoBehaviour
{
	public LeftPanelButton[] panelMenuButtons;

	// starting button offset index
	private int _startIndex = 0;
	public int startIndex
	{
		get => _startIndex;
		set
		{
			// Setting the index applies it at once through SetButtonStates.
			_startIndex = value;
			SetButtonStates();
		}
	}

	public void SetPanelMenuButtonActive(int index)
	{
		foreach (var button in panelMenuButtons)
		{
			if (button == null)
			{
				// Stops at the first null entry, so buttons after a gap keep their toggle state.
				break;
			}
			button.ButtonSetToggleState(false);
		}

		panelMenuButtons[index]?.ButtonSetToggleState(true); // null check
	}

	public void SetButtonStates()
	{
		// With startIndex 2, buttons 1 and 0 are hidden and button 2 is shown; later buttons are
		// left as they are.
		for (int i = startIndex - 1; i >= 0; i--)
		{
			SetPanelMenuButtonEnabledState(i, false);
		}

		SetPanelMenuButtonEnabledState(startIndex, true);
	}

	public void SetPanelMenuButtonEnabledState(int index, bool state)
	{
		panelMenuButtons[index].gameObject.SetActive(state);
	}
}
