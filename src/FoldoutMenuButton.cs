using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button among the menu items under a parent that folds them away (hides every sibling of the
/// button) and unfolds them again on the next press.
/// </summary>
public class FoldoutMenuButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private bool folded;

    private Transform menuItemsParent;

    /// <summary>
    /// Wires the button to fold the children of menuItemsParent.
    /// </summary>
    public void Init(Transform menuItemsParent)
    {
        this.menuItemsParent = menuItemsParent;
        button.onClick.AddListener(() =>
        {
            folded = !folded;
            foreach (Transform child in this.menuItemsParent)
            {
                if (child != transform)
                {
                    child.gameObject.SetActive(!folded);
                }
            }
        });
    }

    /// <summary>
    /// True while the menu items are folded away (hidden).
    /// </summary>
    public bool GetFoldOutState()
    {
        return folded;
    }

    public void SetAsLastSibling()
    {
        transform.SetAsLastSibling();
    }
}
