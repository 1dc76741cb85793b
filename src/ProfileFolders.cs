/*
 * Builds two profile folder paths, one under the user's personal folder and one under the roaming
 * application data folder. The static constructor creates either directory when it is missing on
 * first access to the class.
 */
using System.IO;
using System;

public static class ProfileFolders
{
    public static string profileFolderDocuments
    {
        get;
        private set;
    }
    public static string profileFolderAppdata
    {
        get;
        private set;
    }

    static ProfileFolders()
    {
        GenerateProfileFolders();
    }

    private static void GenerateProfileFolders()
    {
        // Windows-style separators; this path ends with a separator while the appdata path does
        // not.
        profileFolderDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RaceHub Profiles\\";
        profileFolderAppdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Calvelin SimSports\RaceHub\Base Profiles";
        CreateDirectoryIfNotExisting(profileFolderDocuments);
        CreateDirectoryIfNotExisting(profileFolderAppdata);
    }
    
    private static void CreateDirectoryIfNotExisting(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }
}
