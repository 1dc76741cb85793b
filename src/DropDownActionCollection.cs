/*
 * Keeps four lists of listeners for one dropdown and runs them with the event's index, name or
 * both. Every add goes through one helper that drops nulls, so the lists hold only non-null
 * delegates. Duplicates are kept, so an action added twice runs twice and needs two removals.
 * Removal uses List.Remove, which takes out the first equal delegate and does nothing when there
 * is none.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The listeners of one dropdown, one list per kind of user action. Each list runs in the order
/// its actions were added.
/// </summary>
public class DropDownActionCollection
{
    private readonly List<Action<int>> selectedActions = new List<Action<int>>();
    private readonly List<Action<int>> trashedActions = new List<Action<int>>();
    private readonly List<Action<int, string>> renamedActions = new List<Action<int, string>>();
    private readonly List<Action<string>> addedActions = new List<Action<string>>();

    /// <summary>
    /// Adds the given actions; a null action is skipped, so callers can pass only those they need.
    /// </summary>
    public void AddActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> added)
    {
        AddSelectedAction(selected);
        AddTrashedAction(trashed);
        AddRenamedAction(renamed);
        AddAddedAction(added);
    }

    /// <summary>
    /// Removal matches by delegate equality, so callers must pass the same delegate instances they
    /// added; a new lambda written again will not match one added earlier. A null argument matches
    /// nothing and is ignored.
    /// </summary>
    public void RemoveActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> added)
    {
        RemoveSelectedAction(selected);
        RemoveTrashedAction(trashed);
        RemoveRenamedAction(renamed);
        RemoveAddedAction(added);
    }

    public void AddSelectedAction(Action<int> selected)
    {
        Add(selectedActions, selected);
    }

    public void AddTrashedAction(Action<int> trashed)
    {
        Add(trashedActions, trashed);
    }

    public void AddRenamedAction(Action<int, string> renamed)
    {
        Add(renamedActions, renamed);
    }

    public void AddAddedAction(Action<string> added)
    {
        Add(addedActions, added);
    }

    public void RemoveSelectedAction(Action<int> selected)
    {
        selectedActions.Remove(selected);
    }

    public void RemoveTrashedAction(Action<int> trashed)
    {
        trashedActions.Remove(trashed);
    }

    public void RemoveRenamedAction(Action<int, string> renamed)
    {
        renamedActions.Remove(renamed);
    }

    public void RemoveAddedAction(Action<string> added)
    {
        addedActions.Remove(added);
    }

    /// <summary>
    /// The index is passed unchanged to every listener; no range check is made here.
    /// </summary>
    public void RunSelectedActions(int index)
    {
        selectedActions.RunActionListWithArguments(index);
    }

    public void RunTrashedActions(int index)
    {
        trashedActions.RunActionListWithArguments(index);
    }

    public void RunRenamedActions(int index, string newName)
    {
        renamedActions.RunActionListWithArguments(index, newName);
    }

    public void RunAddActions(string newName)
    {
        addedActions.RunActionListWithArguments(newName);
    }

    /// <summary>
    /// The Delegate constraint lets this one helper serve all four list types.
    /// </summary>
    private static void Add<T>(List<T> actions, T action) where T : Delegate
    {
        if (action != null)
        {
            actions.Add(action);
        }
    }
}
