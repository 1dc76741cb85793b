/*
 * Adds the input services, a version label and the graphics optimization to an already built
 * scene, plus the dev playground's test dropdown. EditableDropdown builds each dropdown inactive,
 * fills and wires it, then activates it, taking its item prefab from EditableDropdownItemPrefab.
 * BuildInput depends on the navigation being built first, because it finds the dev playground
 * panel by path and the video player by search.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Video;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The keyboard shortcuts, the version label, the frame-rate and focus handling, and the
        /// dev playground's test dropdown (its own demo items and actions).
        /// </summary>
        private static void BuildInput(GameObject services, GameObject canvas)
        {
            Add<KeyboardShortcutManager>(services);

            var version = AddObject<GetSWVersion>("VersionLabel", canvas.transform);
            version.versionType = SWVersionType.RELEASE;

            var fps = Add<FPSTarget>(services);
            var fade = new GameObject("InactiveFade", typeof(RectTransform), typeof(Image));
            fade.transform.SetParent(canvas.transform, false);
            var optimization = services.AddComponent<GraphicsOptimization>();
            Set(optimization, "uiTransform", canvas.GetComponent<Canvas>());
            optimization.fpsTargetScript = fps;
            // Searches the whole scene, inactive objects included, for a VideoPlayer. If none
            // exists yet, null is assigned, so the background video must already be built.
            optimization.videoPlayer = Object.FindObjectOfType<VideoPlayer>(true);
            optimization.inactiveFade = fade;

            // The path matches the names ContentPanel gives: "ContentPanel" plus DEVPLAYGROUND,
            // then "Panel" plus DevPlaygroundDropdown. If the navigation has not built them, Find
            // returns null and the exception stops the build here.
            Transform panel = canvas.transform.Find("ContentPanelDEVPLAYGROUND/PanelDevPlaygroundDropdown")
                ?? throw new System.InvalidOperationException("The dev playground has no dropdown panel");
            EditableDropdown("TestDropdown", panel, 10).testDropDown = true;
        }

        /// <summary>
        /// A dropdown as a screen holds it: its item prefab, its own button and the add, edit and trash buttons wired
        /// to the handler, and the dialog texts.
        /// </summary>
        private static DropDownMenuHandler EditableDropdown(string name, Transform parent, int maxItems)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
            go.transform.SetParent(parent, false);
            // The object stays inactive while the handler is added and filled. Unity therefore
            // defers the handler's Awake and OnEnable until SetActive(true) below, after its
            // prefab, limits, texts and listeners are in place.
            go.SetActive(false);
            var dropdown = Add<DropDownMenuHandler>(go);
            dropdown.dropDownMenuItemPrefab = EditableDropdownItemPrefab();
            dropdown.maxMenuItems = maxItems;
            dropdown.renameCharacterLimit = 32;
            dropdown.editedString = new LocalizedString("UI", " (edited)");
            dropdown.renameMessage = new LocalizedString("UI", "Rename");
            dropdown.addMessage = new LocalizedString("UI", "Name of the new item");
            dropdown.tooManyItemsWarningTitle = new LocalizedString("UI", "Too many items");
            dropdown.tooManyItemsWarningMessage = new LocalizedString("UI", "Delete an item first.");
            dropdown.dropDownAddButton.onClick.AddListener(dropdown.MenuItemAddStart);
            dropdown.dropDownEditButton.onClick.AddListener(() => dropdown.MenuItemRenameStart(-1));
            dropdown.dropDownTrashButton.onClick.AddListener(dropdown.MenuItemTrash);
            OpenButton(dropdown);
            go.SetActive(true);
            return dropdown;
        }

        private static GameObject EditableDropdownItemPrefab()
        {
            var holder = new GameObject("DropdownPrefabs");
            // The holder is inactive, so the prefab under it stays inactive in the hierarchy and
            // its components do not start while it sits there.
            holder.SetActive(false);
            var go = new GameObject("DropDownMenuItem", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(holder.transform, false);
            go.AddComponent<DropDownMenuItem>().rectTransform = (RectTransform)go.transform;
            Add<DropDownMenuItem>(go);
            return go;
        }
    }
}
