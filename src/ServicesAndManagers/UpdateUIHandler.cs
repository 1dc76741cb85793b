using TMPro;
using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    /// The loading screen shown while a software update downloads. The static calls may come from
    /// the download thread, so they only keep the state, and the next frame shows it.
    /// </summary>
    public class UpdateUIHandler : SingletonMonoBehaviour<UpdateUIHandler>
    {
        [SerializeField] private GameObject loadingUI;
        [SerializeField] private LoadingBarHandler loadingBar;
        [SerializeField] private TMP_Text loadingText;
        [SerializeField] private TMP_Text speedText;

        private static volatile bool _loadingUIActive;
        private static float _progress;
        private static string _loadingText = string.Empty;
        private static string _speedText = string.Empty;

        public static void LoadingUIState(bool state)
        {
            _loadingUIActive = state;
        }

        /// <summary>
        /// Progress is 0 to 1; the texts are the state and the download speed.
        /// </summary>
        public static void UpdateLoadingState(float progress, string text, string speedText)
        {
            _progress = progress;
            _loadingText = text;
            _speedText = speedText;
        }

        private void Update()
        {
            loadingUI.SetActive(_loadingUIActive);
            loadingBar.SetLoadingBarValueNormalized(_progress);
            loadingText.text = _loadingText;
            speedText.text = _speedText;
        }
    }
}
