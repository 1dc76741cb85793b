/*
 * Keeps one list of actions, shared by every instance and filled from any thread under a lock.
 * When the engine calls OnApplicationQuit, it sets IsQuitting and then runs the actions, reporting
 * each action's exception to ErrorInformer.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using ServicesAndManagers;

/// <summary>
/// Tells background work that the application is quitting and runs the registered quit actions.
/// </summary>
public class ApplicationQuitManager : SingletonMonoBehaviour<ApplicationQuitManager>
{
    private static readonly List<Action> quitActions = new List<Action>();

    public static bool IsQuitting { get; private set; }

    public static void AddApplicationQuitAction(Action action)
    {
        lock (quitActions)
        {
            quitActions.Add(action);
        }
    }

    private void Awake()
    {
        IsQuitting = false;
    }

    private void OnApplicationQuit()
    {
        IsQuitting = true;
        Action[] actions;
        lock (quitActions)
        {
            // Copying and clearing under the lock lets the actions run outside it. An action added
            // while they run goes into the emptied list and is never run.
            actions = quitActions.ToArray();
            quitActions.Clear();
        }
        foreach (var action in actions)
        {
            // Each action has its own try, so one that throws does not stop the rest.
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }
}
