/*
 * Turns touch events from a SimSportsDisplay into classified TouchInput objects for subscribed
 * callbacks, and draws a debug indicator for them. OnTouchInput, subscribed in the constructor,
 * only stores the latest DisplayTouchStatus and flags it as new. The owner must call Update, which
 * maps the event to a TouchInputType, lets CalculateTouch classify it against a drag deadzone, and
 * passes the result to actionList. Dispose undoes the subscription and clears the callbacks.
 * TouchInputVisualizer receives TouchInput through the display mediator and moves UI rects to
 * match.
 */
using System;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices.Devices.Display;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Display;
using UnityEngine;

namespace ServicesAndManagers
{
    [Serializable]
    /// <summary>
    /// This Service handles raw touch input and is agnostic of the "Display", please use the Display Mediator if you want to
    /// interact with touch input on the Display
    /// </summary>
    public class TouchInputService : IDisposable
    {
        #region Private and Serialized Fields

        /// <summary>
        /// Written by OnTouchInput and read by Update. It stays null until the first touch event,
        /// which keeps Update idle.
        /// </summary>
        private DisplayTouchStatus displayTouchStatus;

        [SerializeField]
        private TouchInputType touchInputType;

        [SerializeField]
        private Vector2 touchPositionStart;

        [SerializeField]
        private Vector2 touchPositionStartRaw;

        [SerializeField]
        private Vector2 touchPositionCurrentRaw;

        [SerializeField]
        private Vector2 touchPositionCurrent;

        [SerializeField]
        private Vector2 touchPositionNewest;

        [SerializeField]
        private Vector2 touchPositionVector;

        [SerializeField]
        private Vector2 touchPositionVectorRaw;

        [SerializeField]
        private float touchMagnitude;
        
        /// <summary>
        /// Set on each display event and cleared on each processed Update, so a release is reported
        /// only once.
        /// </summary>
        private bool touchUpdated;

        [SerializeField]
        private TouchInputType inputTypeMapped = TouchInputType.ButtonUp;

        /// <summary>
        /// Holds the previous mapped type. Starting at ButtonUp makes the first non-up event count
        /// as a new touch.
        /// </summary>
        [SerializeField]
        private TouchInputType inputTypeMappedLast = TouchInputType.ButtonUp;

        [Space]
        [SerializeField]
        private float timeTouchStart;

        [SerializeField]
        private float timeTouchNewest;

        [SerializeField]
        private float touchDuration;

        /// <summary>
        /// Threshold on the start-to-current distance, in the same normalized units as the
        /// positions.
        /// </summary>
        [Space]
        [SerializeField]
        private float touchDragDeadzone = 0.1f;

        /// <summary>
        /// Shared by every TouchInput of one touch. CreateTouchInput advances it after the ButtonUp
        /// or DragStop that ends the touch, so the closing event keeps the ID of its touch.
        /// </summary>
        [SerializeField]
        private int touchID;
        #endregion

        #region Class Instances
        private SimSportsDisplay display;

        private TouchInput touchInput;

        private readonly List<Action<TouchInput>> actionList = new List<Action<TouchInput>>();
        #endregion

        #region Constructor

        public TouchInputService(SimSportsDisplay display)
        {
            // With a null display the service stays unsubscribed, and Update and Dispose return at
            // once.
            if (display == null) return;

            this.display = display;
            display.PropertyChangedEvent += OnTouchInput;
        }

        /// <summary>
        /// Must be called repeatedly by the owner. Each call reads only the latest stored status,
        /// so events arriving between calls are seen only as the last one.
        /// </summary>
        public void Update()
        {
            if (display == null) return;
            if (displayTouchStatus == null) return;

            // Get the data
            touchPositionNewest.x = displayTouchStatus.TouchInputNormalized.X;
            touchPositionNewest.y = displayTouchStatus.TouchInputNormalized.Y;

            MapTouchInput();

            // Any non-up status passes on every call even without a new event, so a held touch
            // keeps reporting. A ButtonUp passes once, after the event that set it.
            if (!touchUpdated && inputTypeMapped == TouchInputType.ButtonUp)
            {
                // Don't spam button-up's
                return;
            }

            touchUpdated = false;

            if (CalculateTouch())
            {
                ActionUtil.RunActionListWithArguments(actionList, touchInput);
            }
        }

        /// <summary>
        /// Converts the display touch events into touch input types that are recognized by the service
        /// </summary>
        private void MapTouchInput()
        {
            // TE_NO_EVENT also maps to Drag, so a status without an event is treated as a touch
            // still held. Unknown values count as a release.
            switch (displayTouchStatus.TouchEvent)
            {
                case DISPLAY_TOUCH_EVENT.TE_NO_EVENT:
                case DISPLAY_TOUCH_EVENT.TE_MOVE:
                    inputTypeMapped = TouchInputType.Drag;
                    break;

                case DISPLAY_TOUCH_EVENT.TE_DOWN:
                    inputTypeMapped = TouchInputType.ButtonDown;
                    break;

                case DISPLAY_TOUCH_EVENT.TE_UP:
                    inputTypeMapped = TouchInputType.ButtonUp;
                    break;

                default:
                    inputTypeMapped = TouchInputType.ButtonUp;
                    break;
            }
        }

        /// <summary>
        /// Handles Touch Input
        /// </summary>
        private bool CalculateTouch()
        {
            // Branch order decides the type. Example with deadzone 0.1: start (0.2,0.2) and now
            // (0.2,0.35) give magnitude 0.15, so Drag while held and DragStop on release. Now
            // (0.25,0.2) gives 0.05, so ButtonDown first, then DragLessThanDeadzone, then
            // ButtonUp.
            var isNewInput = false;

            touchPositionCurrent = touchPositionNewest;

            touchPositionCurrentRaw.x = displayTouchStatus.TouchInputRaw.X;
            touchPositionCurrentRaw.y = displayTouchStatus.TouchInputRaw.Y;

            // On new input, save start position
            if (inputTypeMappedLast == TouchInputType.ButtonUp && inputTypeMapped != TouchInputType.ButtonUp)
            {
                // A touch starts on the change from ButtonUp to any other type. Start position and
                // time are captured here, so the vector below is zero on this first sample.
                isNewInput = true;
                touchPositionStart = touchPositionCurrent;
                touchPositionStartRaw = touchPositionCurrentRaw;
                timeTouchStart = Time.time;
            }

            timeTouchNewest = Time.time;
            // Computed before the release branches reset timeTouchStart, so ButtonUp and DragStop
            // carry the full duration.
            touchDuration = timeTouchNewest - timeTouchStart;
            inputTypeMappedLast = inputTypeMapped;

            // Points from the current position back to the start. The raw vector uses the raw
            // positions the same way.
            touchPositionVector = touchPositionStart - touchPositionNewest;
            touchMagnitude = touchPositionVector.magnitude;
            touchPositionVectorRaw = touchPositionStartRaw - touchPositionCurrentRaw;

            // On release, a short movement reports ButtonUp and a longer one DragStop.
            // touchPositionStart is kept until the next touch replaces it.
            if (inputTypeMapped == TouchInputType.ButtonUp && touchMagnitude < touchDragDeadzone)
            {
                timeTouchStart = Time.time;

                touchInput = CreateTouchInput(TouchInputType.ButtonUp);

                return true;
            }

            if (inputTypeMapped == TouchInputType.ButtonUp && touchMagnitude > touchDragDeadzone)
            {
                timeTouchStart = Time.time;

                touchInput = CreateTouchInput(TouchInputType.DragStop);

                return true;
            }

            if (touchMagnitude >= touchDragDeadzone)
            {
                touchInput = CreateTouchInput(TouchInputType.Drag);
                
                return true;
            }

            // Reached only with movement below the deadzone. With a positive deadzone, the first
            // sample of a touch always lands here because its vector is zero.
            if (isNewInput)
            {
                touchInput = CreateTouchInput(TouchInputType.ButtonDown);

                return true;
            }

            touchInput = CreateTouchInput(TouchInputType.DragLessThanDeadzone);
            return true;
        }

        private void OnTouchInput(object sender, DevicePropertyEventArgs eventArgs)
        {
            if (eventArgs.property != DevicePropertyEventType.TouchInput) return;

            // A value of another type makes the stored status null, so Update returns early.
            displayTouchStatus = eventArgs.value as DisplayTouchStatus;

            touchUpdated = true;
        }

        /// <summary>
        /// Creates touch input data.
        /// Handles automatic ID incrementing
        /// </summary>
        /// <param name="inputType">Type of input</param>
        /// <returns>TouchInput data object</returns>
        private TouchInput CreateTouchInput(TouchInputType inputType)
        {
            touchInputType = inputType;

            // The constructor takes the raw values in a different order than its fields, and
            // touchPositionNewest becomes TouchPositionNow.
            var touchInput = new TouchInput(touchInputType, touchPositionStart, touchPositionNewest, touchDragDeadzone, touchMagnitude, touchPositionVector, touchPositionCurrentRaw, touchPositionVectorRaw, touchPositionStartRaw, touchDuration, touchID);
            if (inputType == TouchInputType.ButtonUp || inputType == TouchInputType.DragStop)
            {
                touchID++;
            }

            return touchInput;
        }

        public void AddActionToList(Action<TouchInput> action)
        {
            actionList.Add(action);
        }

        public void RemoveActionFromList(Action<TouchInput> action)
        {
            actionList.Remove(action);
        }

        public void Dispose()
        {
            if (display == null)
            {
                display = null;
                return;
            }

            // Once unsubscribed, OnTouchInput stops, and later Update calls return at once because
            // display is null.
            actionList.Clear();

            display.PropertyChangedEvent -= OnTouchInput;

            display = null;
        }

        #endregion
    }

    /// <summary>
    /// Each Update that reaches the callbacks builds a new instance of this class.
    /// </summary>
    public class TouchInput
    {
        public TouchInputType TouchInputType;

        public Vector2 TouchPositionStart;

        public Vector2 TouchPositionStartRaw;

        public Vector2 TouchPositionNow;

        public Vector2 TouchPositionVector;

        public Vector2 TouchPositionRaw;

        public Vector2 TouchPositionVectorRaw;

        public float TouchMagnitude;

        public float TouchDragDeadzone;

        public float TouchDuration;

        public readonly int TouchID;

        public TouchInput(TouchInputType touchInputType, Vector2 touchPositionStart, Vector2 touchPositionNow, float touchDragDeadzone, float touchMagnitude, Vector2 touchPositionVector, Vector2 touchPositionRaw, Vector2 touchPositionVectorRaw, Vector2 touchPositionStartRaw, float touchDuration, int touchID)
        {
            TouchInputType = touchInputType;

            TouchPositionStart = touchPositionStart;

            TouchPositionNow = touchPositionNow;

            TouchDragDeadzone = touchDragDeadzone;

            TouchMagnitude = touchMagnitude;

            TouchPositionVector = touchPositionVector;

            TouchPositionRaw = touchPositionRaw;

            TouchPositionVectorRaw = touchPositionVectorRaw;

            TouchPositionStartRaw = touchPositionStartRaw;

            TouchDuration = touchDuration;

            TouchID = touchID;
        }
    }

    /// <summary>
    /// This class provides visualization of the TouchInput Service
    /// </summary>
    [Serializable]
    public class TouchInputVisualizer
    {
#pragma warning disable 0649
        #region Serialized Fields

        [SerializeField]
        private RectTransform displayRenderContainer;

        [SerializeField]
        private RectTransform touchStartImageHolder;

        [SerializeField]
        private RectTransform touchStartImage;

        [SerializeField]
        private RectTransform touchLineHolder;

        [SerializeField]
        private RectTransform touchLine;
        #endregion
#pragma warning restore 0649

        #region Setup and Visualization

        /// <summary>
        /// This sets up the linking to the Display Mediator and displays relevant touch input
        /// </summary>
        public void SubscribeToDisplayMediatorInput()
        {
            Mediators.Display.MediatorDisplayMaster.SubscribeToTouchInput(UpdateVisuals);
        }

        /// <summary>
        /// This updates the actual "TouchIndicator"
        /// </summary>
        /// <param name="touchInput">The Touch Input Object</param>
        private void UpdateVisuals(TouchInput touchInput)
        {
            // ButtonUp and DragStop hide the indicator and every other type shows it. The
            // positions below are updated either way.
            switch (touchInput.TouchInputType)
            {
                case TouchInputType.ButtonUp:
                case TouchInputType.DragStop:
                    touchStartImageHolder.gameObject.SetActive(false);
                    touchStartImage.gameObject.SetActive(false);
                    touchLineHolder.gameObject.SetActive(false);
                    touchLine.gameObject.SetActive(false);
                    break;
                default:
                    touchStartImageHolder.gameObject.SetActive(true);
                    touchStartImage.gameObject.SetActive(true);
                    touchLineHolder.gameObject.SetActive(true);
                    touchLine.gameObject.SetActive(true);
                    break;
            }

            var width = displayRenderContainer.rect.width;
            var height = displayRenderContainer.rect.height;
            var renderContainerSize = new Vector2(width, height);

            // The normalized start is scaled to the container, with y negated so larger values
            // move down. Example: (0.5,0.25) in an 800x480 container gives local (400,-120).
            touchStartImageHolder.transform.localPosition = new Vector3(touchInput.TouchPositionStart.x * width, -touchInput.TouchPositionStart.y * height, 0);
            var touchStartImageRect = touchStartImage.rect;
            // Both sides use the width, so the marker is a square of deadzone times width, for
            // example 0.1 x 800 = 80.
            touchStartImageRect.width = touchInput.TouchDragDeadzone * width;
            touchStartImageRect.height = touchInput.TouchDragDeadzone * width;
            touchStartImage.sizeDelta = new Vector2(touchStartImageRect.width, touchStartImageRect.height);

            touchLineHolder.transform.localPosition = new Vector3(touchInput.TouchPositionStart.x * width, -touchInput.TouchPositionStart.y * height, 0);
            var angle = Vector2.SignedAngle(Vector2.up, touchInput.TouchPositionVectorRaw);
            touchLine.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle));
            // The rotation comes from the raw vector, while this length comes from the normalized
            // one, scaled per axis. Example: (0.1,-0.05) in 800x480 gives (80,24), a length of
            // about 83.5. The line is 10 wide.
            var val = new Vector2(Mathf.Abs(touchInput.TouchPositionVector.x), Mathf.Abs(touchInput.TouchPositionVector.y)) * renderContainerSize;
            var magnitude = val.magnitude;
            touchLine.sizeDelta = new Vector2(10, magnitude);
        }

        #endregion
    }
}
