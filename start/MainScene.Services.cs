/*
 * Builds the input-lock overlay under the canvas. A manager object holds a locker overlay, and the
 * overlay holds a spinner, a loading bar, a title and a message text. The bar and the overlay are
 * hidden first. The InputLockerManager component is then added to the still-active manager object
 * and handed its parts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UtilsGeneric;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The input locker: an overlay, hidden at start, with its title, message, spinner and
        /// loading bar (hidden at start).
        /// </summary>
        private static void BuildServices(GameObject services, GameObject canvas)
        {
            var manager = new GameObject("InputLockerManager", typeof(RectTransform));
            manager.transform.SetParent(canvas.transform, false);
            var locker = new GameObject("InputLocker", typeof(RectTransform), typeof(Image));
            locker.transform.SetParent(manager.transform, false);
            var spinner = new GameObject("Spinner", typeof(RectTransform), typeof(Image));
            spinner.transform.SetParent(locker.transform, false);
            var bar = AddObject<LoadingBarHandler>("LoadingBar", locker.transform);
            bar.gameObject.SetActive(false);
            locker.SetActive(false);

            // Only the overlay beneath it is inactive, so the manager component sits on an active
            // object while its fields are filled in.
            var inputLocker = manager.AddComponent<InputLockerManager>();
            Set(inputLocker, "inputLocker", locker);
            Set(inputLocker, "spinner", spinner);
            Set(inputLocker, "loadingBarHandler", bar);
            Set(inputLocker, "title", AddObject<TextMeshProUGUI>("Title", locker.transform));
            Set(inputLocker, "messageText", AddObject<RandomStringInText>("Message", locker.transform));
        }
    }
}
