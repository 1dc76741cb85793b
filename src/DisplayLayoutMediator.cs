/*
 * Keeps a list of layout prefabs and instantiates the chosen one under either a canvas parent or a
 * 3D parent, depending on the prefab's layout3D flag. At Start the selector fills its dropdown,
 * reports the current index and registers SpawnCanvasLayoutWithIndex as its selection callback, so
 * picking entry i spawns displayLayouts[i]. Every static method works through the singleton
 * Instance. The name and editable-state lists come out in displayLayouts order, so their indices
 * line up with the dropdown entries.
 */
using System.Collections.Generic;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Serialization;

public class DisplayLayoutMediator : SingletonMonoBehaviour<DisplayLayoutMediator> {
	[SerializeField]
	private DisplayLayoutSelector displayLayoutSelector;
	
	[SerializeField]
	private Transform displayCanvasRender;
	
	[SerializeField]
	private Transform display3DRender;
	
	[SerializeField]
	private List<DisplayLayout> displayLayouts;

	private DisplayLayout currentDisplayLayout;
	void Start() {
		displayLayoutSelector.AddLayoutNamesToDropdown();
		displayLayoutSelector.SetCurrentLayoutIndexToMediator();
		displayLayoutSelector.AddSelectionAction(SpawnCanvasLayoutWithIndex);
	}
	

	public static void SpawnCanvasLayoutWithIndex(int index) {
		// The index must lie within displayLayouts, or the List indexer throws
		// ArgumentOutOfRangeException.
		SpawnCanvasLayout(Instance.displayLayouts[index]);
	}

	/// <summary>
	/// Spawns a layout under display render
	/// </summary>
	/// <param name="layout"></param>
	/// <param name="destroyExisting"></param>
	/// <returns>The instantiated DisplayLayout</returns>
	public static DisplayLayout SpawnCanvasLayout(DisplayLayout layout,bool destroyExisting =true) {
		
		// Unity's Destroy takes effect at the end of the frame, so old children still exist during
		// the rest of this frame.
		if(destroyExisting)
			Instance.DestroyExistingLayouts();
		
		DisplayLayout newLayout;

		if (layout.layout3D) {
			newLayout = Instantiate(layout,Instance.display3DRender);
		}
		else
			newLayout = Instantiate(layout,Instance.displayCanvasRender);

		// The prefab from the list is stored, not the clone, so GetCurrentLayoutIndex can find it
		// in displayLayouts by reference.
		Instance.currentDisplayLayout = layout;
		return newLayout;
	}

	public static List<string> GetLayoutNames() {
		List<string> names = new();
		foreach (var layout in Instance.displayLayouts) {
			names.Add(layout.LayoutName);
		}
		return names;
	}
	
	public static List<bool> GetLayoutNamesEditableState() {
		List<bool> editableStates = new();
		foreach (var layout in Instance.displayLayouts) {
			editableStates.Add(layout.GetEditableState());
		}
		return editableStates;
	}

	public static int GetCurrentLayoutIndex() {
		for (int i = 0; i < Instance.displayLayouts.Count; i++) {
			if (Instance.currentDisplayLayout == Instance.displayLayouts[i]) {
				return i;
			}
		}
		Debug.LogWarning("Active layout couldn't be found, are you sure you've instantiated one?");
		// -1 means no layout from the list has been spawned yet.
		return -1;
	}
	

	/// <summary>
	/// Both parents are cleared because the previous layout may sit under either one.
	/// </summary>
	void DestroyExistingLayouts() {
		foreach (Transform child in displayCanvasRender) {
			Destroy(child.gameObject);
		}

		foreach (Transform child in display3DRender) {
			Destroy(child.gameObject);
		}
	}
}
