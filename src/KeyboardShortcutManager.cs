/*
 * Polls keyboard shortcuts every frame by keeping a shared static list of check callbacks that
 * Update invokes one after another. The static methods wrap a key or key set and a response into a
 * closure and add it to the list. Closures ask the singleton to remove them, and that removal is
 * deferred to the end of the frame through a coroutine. At start it registers left Ctrl, left Alt
 * and L held together to open the log folder through the system shell when that folder exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Race_Hub_ServerUpdatePlugin;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public class KeyboardShortcutManager : SingletonMonoBehaviour<KeyboardShortcutManager>
{
    /// <summary>
    /// Shared by all registrations; each entry runs once per frame from Update until it is removed.
    /// </summary>
    private static List<Action> inputCheckActions = new();


    private void Start()
    {
        var OpenLogsKeyCombination = new List<KeyControl>
        {
            Keyboard.current.leftCtrlKey, 
            Keyboard.current.leftAltKey, 
            Keyboard.current.lKey
        };

        RunActionWithKeyCombination(() =>
            {
                if (!Directory.Exists(LogFileManager.PathToLogsDirectory)) return;
                System.Diagnostics.Process.Start(LogFileManager.PathToLogsDirectory);
            },
            OpenLogsKeyCombination
        );
        
    }
    private void Update()
    {
        // When this flag is set no shortcut is checked that frame, so a key press landing only in
        // such a frame is not seen.
        if (GraphicsOptimization.graphicsUpdateNotNeeded)
        {
            return;
        }
        
        if (inputCheckActions.Count > 0)
        {
            // Iterates over a copy so callbacks registered during this pass don't change the
            // collection being enumerated; they first run next frame.
            foreach (var action in inputCheckActions.ToArray())
            {
                if(action == null) return;
                
                action.Invoke();
            }
        }
    }

    private void RemoveInputCheckAction(Action action)
    {
        // Removal waits for the end of the frame, after the checks in Update have run.
        StartCoroutine(RemoveInputCheckActionAtEndOfframe(action));
    }

    private IEnumerator RemoveInputCheckActionAtEndOfframe(Action action)
    {
        yield return new WaitForEndOfFrame();
        // A removal requested twice, for example by both the key check and the button's click
        // listener, finds the entry gone the second time and does nothing.
        if (inputCheckActions.Contains(action))
        {
            inputCheckActions.Remove(action);
        }
    }

    #region Public Functions

    public static void PressButtonWithKey(Button button, KeyControl key)
    {
        // The click listener drops the key check when the button is clicked some other way, so the
        // shortcut fires at most once either way.
        button.onClick.AddListener(RemoveInputCheckAction);
        inputCheckActions.Add(CheckButtonAction);
        
        void CheckButtonAction()
        {
            // A destroyed Unity button compares equal to null, so the check unregisters itself
            // instead of invoking it.
            if (button == null)
            {
                Instance.RemoveInputCheckAction(CheckButtonAction);
                return;
            }

            if (key.wasPressedThisFrame)
            {
                button.onClick.Invoke();
                Instance.RemoveInputCheckAction(CheckButtonAction);
            }
        }

        //Adding this function as a listener when input already fired by other means
        void RemoveInputCheckAction()
        {
            Instance.RemoveInputCheckAction(CheckButtonAction);
        }
    }

    public static void RunActionWithKey(Action action, KeyControl key)
    {
        inputCheckActions.Add(CheckAction);

        void CheckAction()
        {
            // Unlike PressButtonWithKey this check stays registered after firing and responds to
            // every press; it only removes itself once the action or key is null.
            if (action == null || key == null)
            {
                Instance.RemoveInputCheckAction(CheckAction);
                return;
            }

            if (key.wasPressedThisFrame)
            {
                action.Invoke();
            }
        }
    }

    public static void RunActionWithKeyCombination(Action action, List<KeyControl> keys)
    {
        inputCheckActions.Add(CheckAction);

        void CheckAction()
        {
            // With no keys the held test would pass and the pressed-this-frame test fail, so the
            // check is dropped instead.
            if (action == null || keys.Count == 0)
            {
                Instance.RemoveInputCheckAction(CheckAction);
                return;
            }

            var keysPressed = true;
            var pressedThisFrame = false;
            foreach (var key in keys)
            {
                if (key.IsPressed() == false)
                {
                    keysPressed = false;
                    break;
                }
            }

            foreach (var key in keys)
            {
                if (key.wasPressedThisFrame == false) continue;
                pressedThisFrame = true;
                break;
            }

            // Fires only when every key is held and at least one went down this frame: with Ctrl
            // and Alt held and L pressed now it fires, while holding all three on the next frame
            // does not fire again.
            if (keysPressed & pressedThisFrame)
            {
                action.Invoke();
            }
        }
    }

    #endregion
}
