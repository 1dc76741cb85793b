/*
 * Connects the display profile manager to the display layout mediator and builds display profiles.
 * On Start it subscribes ProfileChanged, which reads the current profile's single serializables
 * entry and selects a layout by name when one is stored, or by index otherwise. Update runs each
 * of the two callback lists when its flag is set, then clears the flag so the list runs once for
 * each time the flag is raised.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MyBox;

using Assets.Race_Hub_Scripts.Services.SimData;



public class DisplayLayoutService : ServicesAndManagers.SingletonMonoBehaviour<DisplayLayoutService>, ProfileManagement.IProfileBuilder<DisplayLayoutIdentifier, DefaultDisplaySerializables>
{


    private List<Action> newEffectAddedActions = new List<Action>();
    private List<Action> effectUpdatedActions = new List<Action>();

    bool newLayoutAdded;
    bool layoutUpdated;

    private void Start()
    {
        ProfileManagerHandler.Display.AddProfileChangeAction(ProfileChanged);
    }

    private void Update()
    {
        if (newLayoutAdded)
        {
            ActionUtil.RunActionList(newEffectAddedActions);
            newLayoutAdded = false;
        }

        if (layoutUpdated)
        {
            ActionUtil.RunActionList(Instance.effectUpdatedActions);
            layoutUpdated = false;
        }
    }

    private ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> GetCurrentProfile()
    {
        return ProfileManagerHandler.Display.GetCurrentProfile();
    }

    void ProfileChanged()
    {
        DefaultDisplaySerializables serializables = GetCurrentProfile().GetSerializablesSingle();

        // A stored name takes precedence, and the index is used only when the name is null or
        // empty.
        if(!serializables.layoutName.IsNullOrEmpty())
        {
            SetCurrentLayoutByName(serializables.layoutName);
        }
        else
        {
            SetCurrentLayout(serializables.layoutIndex);
        }
    }

    static void SetCurrentLayout(int index)
    {
        MediatorDisplayLayout.SetCurrentLayout(index);
    }

    static void SetCurrentLayoutByName(string layoutName)
    {
        MediatorDisplayLayout.SetCurrentLayoutWithString(layoutName);
    }



    public ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> BuildProfileFromCurrentSetup()
    {
        // Instance entry point for the profile builder interface; each call gets a new random
        // Guid.
        return BuildProfileFromCurrentSetup(Guid.NewGuid());
    }

    /// <summary>
    /// Gives the profile the string form of the Guid as its id and a single newly constructed
    /// serializables entry, so the entry holds whatever defaults DefaultDisplaySerializables sets.
    /// </summary>
    public static ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> BuildProfileFromCurrentSetup(Guid id)
    {
        ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables> profile
            = new ProfileManagerProfile<DisplayLayoutIdentifier, DefaultDisplaySerializables>()
            {
                id = id.ToString()
            };

        profile.ReplaceSerializablesSingle(BuildDefaultDisplaySerializables());


        return profile;
    }

    static DefaultDisplaySerializables BuildDefaultDisplaySerializables()
    {
        DefaultDisplaySerializables serializables
        = new DefaultDisplaySerializables();

        return serializables;
    }





}
