using QuavaVex.Services;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs lists of actions in order; the Try variants keep going past failures.
/// </summary>
public static class ActionUtil // Util used to execute list of actions
{
    /// <summary>
    /// Execute list of actions.
    /// </summary>
    /// <param name="actions">List of actions to execute. </param>
    public static void RunActionList(this List<System.Action> actions)
    {
        // An exception thrown by any action stops the loop, and the remaining actions do not run.
        foreach (var action in actions)
        {
            action();
        }
    }

    /// <summary>
    /// Execute list of actions.
    /// </summary>
    /// <param name="actions">List of actions to execute. </param>
    /// <returns>True if an error occurred.</returns>
    public static bool TryRunActionList(this List<System.Action> actions)
    {
        // Every action runs even after one fails; each exception goes to ErrorInformer and is not
        // rethrown.
        bool containsError = false;
        foreach (var action in actions)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                containsError = true;
                ErrorInformer.AddException(exception);
            }
        }
        // True means at least one action threw; an empty list returns false.
        return containsError;
    }

    /// <summary>
    /// Execute list of actions with argument.
    /// </summary>
    /// <param name="actions">List of actions to execute. </param>
    /// <param name="variable">Variable sent to the action methods. </param>
    public static void RunActionListWithArguments<T>(this List<System.Action<T>> actions,
                                                     T variable)
    {
        foreach (var action in actions)
        {
            action(variable);
        }

    }

    /// <summary>
    /// Execute list of actions with arguments.
    /// </summary>
    /// <param name="actions">List of actions to execute. </param>
    /// <param name="variableT">Variable sent to the action methods. </param>
    /// <param name="variableT2">Variable sent to the action methods. </param>
    public static void RunActionListWithArguments<T, T2>(this List<System.Action<T, T2>> actions,
                                                         T variableT,
                                                         T2 variableT2)
    {
        foreach (var action in actions)
        {
            action(variableT, variableT2);
        }
    }

    /// <summary>
    /// Execute list of actions with arguments.
    /// </summary>
    /// <param name="actions">List of actions to execute.</param>
    /// <param name="variableT">Variable sent to the action methods.</param> 
    /// <param name="variableT2">Variable sent to the action methods .</param> 
    /// <param name="variableT3">Variable sent to the action methods. </param> 
    public static void RunActionListWithArguments<T, T2, T3>(this List<System.Action<T, T2, T3>> actions,
                                                           T variableT,
                                                           T2 variableT2,
                                                           T3 variableT3)
    {
        foreach (var action in actions)
        {
            action(variableT, variableT2, variableT3);
        }
    }

    /// <summary>
    /// Execute list of actions with an argument.
    /// </summary>
    /// <param name="actions">List of actions to execute. </param>
    /// <param name="variable">Variable sent to the action methods. </param>
    /// <returns>An error occured</returns>
    public static bool TryRunActionListWithT<T>(this List<System.Action<T>> actions,
                                                           T variable)
    {
        // Same rule as TryRunActionList: failures are reported, skipped, and reflected in the
        // return value.
        bool containsError = false;
        foreach(var action in actions)
        {
            try
            {
                action(variable);
            } catch(Exception exception)
            {
                containsError = true;
                ErrorInformer.AddException(exception);
            }
        }
        return containsError;
    }

    /// <summary>
    /// Execute an action with retries.
    /// </summary>
    /// <param name="action">The action to execute. Shall return true at success else false. </param>
    /// <param name="retries">Amount of tries to perform. </param>
    /// <returns>True for success. </returns>
    public static bool ExecuteActionWithRetries(Func<bool> action, uint retries = 1)
    {
        // retries is the total number of attempts, so 1 means one call with no retry, and 0 never
        // calls the action and returns false.
        for (int i = 0; i < retries; ++i)
        {
            if (action())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Execute an action with retries.
    /// </summary>
    /// <param name="action">The action to execute. (Takes one parameter). Shall return true at success else false. </param>
    /// <param name="variableT1">An argument to send to the exectuded action. </param>
    /// <param name="retries">Amount of tries to perform. </param>
    /// <returns>True for success. </returns>
    public static bool ExecuteActionWithRetries<T1>(Func<T1, bool> action,
                                                    T1 variableT1, 
                                                    uint retries = 1)
    {
        // Same as the overload above; the same argument is passed on every attempt.
        for (int i = 0; i < retries; ++i)
        {
            if (action(variableT1))
            {
                return true;
            }
        }
        return false;
    }
}
