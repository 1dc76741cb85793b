using System.Collections.Generic;
using QuavaVex.Services;

namespace ServicesAndManagers
{
    /// <summary>
    /// Shows queued dialog frames one at a time, lowest priority number first.
    /// </summary>
    public class DialogBoxManager : SingletonMonoBehaviour<DialogBoxManager>
    {
        private readonly List<KeyValuePair<int, UIBuilderFrame>> dialogBoxQueue = new List<KeyValuePair<int, UIBuilderFrame>>();

        private bool isDialogBoxRunning;
        
        private void Update() {
            // If no dialog boxes are active and the queue is not empty, run the dialog box logic
            if (isDialogBoxRunning || dialogBoxQueue.Count <= 0) return;
            
            isDialogBoxRunning = ShowDialogBox();
        }

        // Sorts dialog box queue by priority and sets that box to active
        private bool ShowDialogBox() 
        {
            // Sorts ascending, so the smallest integer priority is shown first. List.Sort is
            // unstable, so equal priorities may come out in any order.
            dialogBoxQueue.Sort((a, b) => a.Key.CompareTo(b.Key));

            var (key, value) = dialogBoxQueue[0];
            dialogBoxQueue.RemoveAt(0);

            // A null or destroyed entry is dropped from the queue, and the next frame tries the
            // next entry.
            if (value == null || value.gameObject == null)
            {
                ErrorInformer.AddErrorMessage("Dialog box is null!");
                return false;
            }

            value.gameObject.SetActive(true);

            // Set the flag to indicate a dialog box is active
            return true;
        }
        
        // Adds a dialog box to queue for later use
        public void AddDialogBoxToQueue(UIBuilderFrame uiBuilderFrame, DialogBoxQueuePriority priority) 
        {
            var dialogBoxPriorityPair = new KeyValuePair<int, UIBuilderFrame>((int)priority, uiBuilderFrame);
            dialogBoxQueue.Add(dialogBoxPriorityPair);
        }

        // Sets the state of the dialog box is running bool. Used when changing a dialog box
        public void SetDialogBoxRunningBool(bool state) {
            isDialogBoxRunning = state;
        }
    }
}
