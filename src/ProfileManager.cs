using System;
using System.Collections.Generic;
using System.IO;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.XML;
using SFB;
using UnityEngine;

/// <summary>
/// class that holds an manages profles.
/// T is the type handled in serializables list.
/// K is the type handled in a serializables single.
/// </summary>
[Serializable]
public class ProfileManager<T, K> where T : class where K : class
{
    /// <summary>
    /// Builder used to build profiles from current program setup
    /// </summary>
    private ProfileManagement.IProfileBuilder<T, K> _profileBuilder;

    [SerializeField]
    private string _profileSubFolderName = "Please name me";

    /// <summary>
    /// Cached location path for profiles for this profiles identity type
    /// </summary>
    public string defaultSavePath { get; private set; }

    /// <summary>
    /// location of profile info for this profiles identity
    /// </summary>
    private string defaultInfoFilePath;
    
    /// <summary>
    /// profile info for this profile
    /// </summary>
    [SerializeField]
    private ProfileInfo _profileInfo;

    /// <summary>
    /// List of all profiles loaded.
    /// </summary>
    [SerializeField]
    private List<ProfileManagerProfile<T, K>> profiles;

    /// <summary>
    /// current profile this manager is using
    /// </summary>
    [SerializeField]
    private ProfileManagerProfile<T, K> currentProfile;

    /// <summary>
    /// default profile. this is the profile loaded automatically upon startup.
    /// </summary>
    [SerializeField]
    private ProfileManagerProfile<T, K> defaultProfile;

    /// <summary>
    /// Profiles changed actions to run.
    /// </summary>
    private List<Action> profilesChangedActionList = new List<Action>();

    /// <summary>
    /// Whether profiles changed to make available to eventless computing in refresh
    /// </summary>
    private bool profilesChanged = false;

    /// <summary>
    /// Initialze profilemanager with profile builder
    /// </summary>
    /// <param name="profileBuilder"></param>
    public void Init(ProfileManagement.IProfileBuilder<T, K> profileBuilder)
    {
        _profileBuilder = profileBuilder;
        // Each manager gets its own subfolder, and its info file shares the subfolder's name. For
        // example, the subfolder "LED" gives ".../Base Profiles/LED/LED.profileInfo".
        defaultSavePath = ProfileFolders.profileFolderAppdata + "/" + _profileSubFolderName;
        defaultInfoFilePath = defaultSavePath + "/" + _profileSubFolderName + ".profileInfo";
        // Order matters: the folder must exist before the default profile is saved into it, and
        // the info is loaded only after that, so a first run reads the default it just wrote.
        CreateDefaultDirectoryIfNotExisting();
        CreateDefaultProfileIfNoProfileExists();
        LoadProfileInfo();
        // Reloading clears the list built by the default-profile step and rereads the profiles
        // from disk.
        LoadAllProfilesFromPath(defaultSavePath);
        SetCurrentProfileToDefault();
    }

    /// <summary>
    /// If Profiles have changed since last this method was called.
    /// Typically called once per frame in Update()
    /// We use this to make changing profiles event-less.
    /// </summary>
    public void Refresh()
    {
        if (profilesChanged)
        {
            profilesChanged = false;
            // The actions are deferred to end of frame, and Refresh is called from Update, so
            // several changes in one frame fire the list once.
            CoroutineHandler.StartCoroutineExternal(RunProfilesChangedActionList());
        }
    }

    /// <summary>
    /// Wait for end of frame, then run profile change actions.
    /// </summary>
    /// <returns>IEnumerator</returns>
    private System.Collections.IEnumerator RunProfilesChangedActionList()
    {
        yield return new WaitForEndOfFrame();
        ActionUtil.RunActionList(profilesChangedActionList);
    }
    
    /// <summary>
    /// Checks to see if the defaultSavePath directory does not already exist, then makes directory if not.
    /// </summary>
    void CreateDefaultDirectoryIfNotExisting()
    {
        if (!Directory.Exists(defaultSavePath))
        {
            Directory.CreateDirectory(defaultSavePath);
        }
    }

    /// <summary>
    /// Checks if there are no profiles in the defaultSavePath location. Then adds default profile if none.
    /// </summary>
    void CreateDefaultProfileIfNoProfileExists()
    {
        try
        {
            // The missing info file, not a missing profile, is what marks a first run. If the info
            // file is deleted, another "Default" profile is created, or the existing one is
            // updated if it is still on disk.
            if (!File.Exists(defaultInfoFilePath))
            {
                var addedProfile = BuildProfileFromCurrentSetup();
                addedProfile.id = "Default";
                UpdateOrAddProfile(addedProfile);
                // Index 0 assumes the list held no profiles before, which is true for a first run.
                SetCurrentProfile(0);
                SetDefaultProfileToCurrent();
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Error while checking for and/or creating default profile. " + e, null);
        }
    }

    /// <summary>
    /// Calls the Builder's build profile function, then returns created profile.
    /// </summary>
    private ProfileManagerProfile<T, K> BuildProfileFromCurrentSetup()
    {
        return _profileBuilder.BuildProfileFromCurrentSetup();
    }

    /// <summary>
    /// Loads profile info from file.
    /// Profile info is saved seperately.
    /// </summary>
    void LoadProfileInfo()
    {
        try
        {
            if (File.Exists(defaultInfoFilePath))
            {
                string text = File.ReadAllText(defaultInfoFilePath);
                // A file that fails to parse leaves the previous _profileInfo in place and only
                // reports an error.
                var info = JsonUtility.FromJson<ProfileInfo>(text);
                _profileInfo = info;
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Unable to load profile info. " + e, null);
        }
    }

    /// <summary>
    /// Saves the profile info to defaultInfoFilePath
    /// </summary>
    void SaveProfileInfo()
    {
        string infoJson = _profileInfo.ToJson();

        try
        {
            if (File.Exists(defaultInfoFilePath))
            {
                // Delete-then-write: a failure between the two steps leaves no info file, and the
                // next start treats that as a first run.
                File.Delete(defaultInfoFilePath);
            }

            File.WriteAllText(defaultInfoFilePath, infoJson);
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorWithTrace("Unable to save profile info. " + e, null);
        }
    }

    /// <summary>
    /// Add a profile from a json file, if successfull add it to profiles.
    /// </summary>
    void AddProfileFromJsonFile(string jsonFilePath)
    {
        if (File.Exists(jsonFilePath))
        {
            try
            {
                string jsonText = File.ReadAllText(jsonFilePath);
                // Profiles keep their stored id; importing a file whose id already exists adds a
                // duplicate entry rather than replacing it.
                var newProfile = JsonUtility.FromJson<ProfileManagerProfile<T, K>>(jsonText);
                profiles.Add(newProfile);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorWithTrace("Unable to load profile. " + e, null);
            }
        }
    }

    /// <summary>
    /// Find all json files in directory and add them to profile list. 
    /// </summary>
    /// <param name="path">Path to the directory to search</param>
    void LoadAllProfilesFromPath(string path)
    {
        profiles.Clear();
        // Only .json files at the top level are read; the .profileInfo file is never picked up by
        // this filter.
        var jsonFilePath = Directory.GetFiles(path, "*.json");

        //Check all json files in default save profile directory
        //add each of them to profile list.
        foreach (var jsonFile in jsonFilePath)
        {
            AddProfileFromJsonFile(jsonFile);
        }

        // When no profile matches the saved default ID, the first loaded profile becomes the
        // default.
        FindDefaultProfile();
        ProfilesChanged();
    }

    /// <summary>
    /// Save current list of profiles.
    /// </summary>
    void SaveProfiles()
    {
        //Check all profile choices parsed by name
        foreach (var profileChoices in profiles)
        {
            // File names come from the profile name, not the ID, so two profiles with the same
            // name overwrite one file, and the last one in the list wins.
            string savePath = defaultSavePath + "/" + profileChoices.name + ".json";
            string profilesJson = profileChoices.ToJson();

            try
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }

                File.WriteAllText(savePath, profilesJson);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorWithTrace("Unable to save profiles. " + e, null);
            }
        }
    }

    /// <summary>
    /// Flags the profiles as changed. used to create event-less profile change handling.
    /// </summary>
    private void ProfilesChanged()
    {
        profilesChanged = true;
    }

    /// <summary>
    /// Go through the list of profiles, and find the one that has the same ID as the default profile id string.
    /// </summary>
    private void FindDefaultProfile()
    {
        bool foundDefaultProfile = false;
        foreach (ProfileManagerProfile<T, K> profile in profiles)
        {
            // No break: if IDs repeat, the last match becomes the default.
            if (profile.id == _profileInfo.defaultProfileID)
            {
                defaultProfile = profile;
                foundDefaultProfile = true;
            }
        }

        if (!foundDefaultProfile && profiles.Count > 0)
        {
            defaultProfile = profiles[0];
        }
    }

    /// <summary>
    /// Sets current profile to the found default profile.
    /// </summary>
    public void SetCurrentProfileToDefault()
    {
        FindDefaultProfile();
        currentProfile = defaultProfile;
        ProfilesChanged();
    }

    /// <summary>
    /// Sets default profile to the current profile, then save the profileManager info.
    /// </summary>
    public void SetDefaultProfileToCurrent()
    {
        // Throws if no current profile is set; only the ID is persisted, and the object itself is
        // found again on load.
        _profileInfo.defaultProfileID = currentProfile.id;
        defaultProfile = currentProfile;
        SaveProfileInfo();
        ProfilesChanged();
    }

    /// <summary>
    /// Set the current profile to the one with the specified index.
    /// </summary>
    /// <param name="index">index of profile in profiles list.</param>
    public void SetCurrentProfile(int index)
    {
        // Out-of-range indexes are reported and leave the current profile unchanged.
        if (index < 0 || profiles.Count <= index)
        {
            ErrorInformer.AddErrorMessage("Attempted to set profile index that doesn't exist.");
            return;
        }

        currentProfile = profiles[index];
        ProfilesChanged();
    }

    /// <summary>
    /// Get the current profile.
    /// </summary>
    public ProfileManagerProfile<T, K> GetCurrentProfile()
    {
        return currentProfile;
    }
    
    /// <summary>
    /// Get current profile serializables list
    /// </summary>
    /// <returns>List of Serializable Type T</returns>
    public List<T> GetCurrentProfileSerializables()
    {
        if (currentProfile == null)
        {
            return null;
        }
        return currentProfile.GetSerializables();
    }
    
    /// <summary>
    /// Get current profile serializable of type K (Single)
    /// </summary>
    /// <returns>Serializable Type K</returns>
    public K GetCurrentProfileSerializablesSingle()
    {
        // Unlike the list getter, this one does not check for a missing current profile.
        return currentProfile.GetSerializablesSingle();
    }

    /// <summary>
    /// Get current profile index in profiles.
    /// </summary>
    /// <returns>Index</returns>
    public int GetCurrentProfileIndex()
    {
        // Returns -1 if the current profile is no longer in the list.
        return profiles.IndexOf(currentProfile);
    }

    /// <summary>
    /// Imports a profile from file.
    /// </summary>
    /// <param name="filePath">File path of profilein file system</param>
    public void ImportProfile(string filePath)
    {
        // A file that is missing or fails to parse adds nothing, but every profile is still saved
        // again.
        AddProfileFromJsonFile(filePath);
        SaveProfiles();
        ProfilesChanged();
    }

    /// <summary>
    /// Exports a profile to file.
    /// </summary>
    /// <param name="profile">The profile to serialize.</param>
    public void ExportProfile(ProfileManagerProfile<T, K> profile)
    {
        // Existing files at the chosen path are replaced; the callback runs only after the async
        // dialog closes.
        FileSelectWrapper.SaveFilePanelAsync("Export Profile", defaultSavePath, "Profile", Extensions, filePath =>
        {
            if(File.Exists(filePath))
                File.Delete(filePath);
            File.WriteAllText(filePath, profile.ToJson());
        });
    }

    /// <summary>
    /// File extensions for a profile.
    /// </summary>
    private static readonly ExtensionFilter[] Extensions =
    {
        new ExtensionFilter("Settings", "json"),
    };

    /// <summary>
    /// Takes the passed in profile and updates it to existing profile with same id.
    /// If the passed in profile is not found to exist, it is added instead.
    /// </summary>
    /// <param name="profileToAddOrUpdate">Profile to add or update</param>
    public void UpdateOrAddProfile(ProfileManagerProfile<T, K> profileToAddOrUpdate, bool noUpdate = false)
    {
        if (profileToAddOrUpdate == null)
        {
            ErrorInformer.AddErrorWithTrace("GetType received profile that is null.", null);
            return;
        }

        // An empty ID means "update the current profile", which requires a current profile to
        // exist.
        if (profileToAddOrUpdate.id == "")
        {
            profileToAddOrUpdate.id = currentProfile.id;
        }

        bool updatedProfile = false;
        foreach (ProfileManagerProfile<T, K> profile in profiles)
        {
            if (profile.id == profileToAddOrUpdate.id)
            {
                // A match has its data replaced in place, so references held elsewhere stay valid
                // while the name and keys are kept.
                profile.ReplaceSerializables(profileToAddOrUpdate.GetSerializables());
                profile.ReplaceSerializablesSingle(profileToAddOrUpdate.GetSerializablesSingle());
                updatedProfile = true;
                break;
            }
        }

        if (!updatedProfile)
        {
            profiles.Add(profileToAddOrUpdate);
        }

        SaveProfiles();
        // noUpdate still saves to disk but does not notify listeners.
        if (!noUpdate)
        {
            ProfilesChanged();
        }
    }

    /// <summary>
    /// Add profile change action to perform when profiles changed.
    /// </summary>
    /// <param name="action">Action</param>
    public void AddProfileChangeAction(Action action)
    {
        profilesChangedActionList.Add(action);
    }

    /// <summary>
    /// Remove profile change action.
    /// </summary>
    /// <param name="action">Action to remove.</param>
    public void RemoveProfileChangeAction(Action action)
    {
        profilesChangedActionList.Remove(action);
    }
}
