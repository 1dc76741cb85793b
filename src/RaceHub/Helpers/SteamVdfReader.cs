/*
 * Builds a map from installed Steam game names to the steamapps folder of the library that holds
 * each one. GetAppIdLibraryDictionary scans libraryfolders.vdf line by line, taking each library
 * "path" and the app IDs listed in its "apps" block; GetAppIdNamesDictionary then opens each app's
 * appmanifest file in that folder to read its ID and name. AppNamesInstallPathDictionary joins the
 * two results, and GetQuotedString is the tokenizer every stage uses to pull quoted words out of a
 * line. A missing or empty library file makes the whole result null.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Assets.Race_Hub_Scripts.Services.Helpers;
using QuavaVex.Services;

namespace RaceHub.Helpers
{
    public static class SteamVdfReader
    {
        public static Dictionary<string, string> AppNamesInstallPathDictionary(string dirPath)
        {
            Dictionary<string, string> appIDLibraryDict = GetAppIdLibraryDictionary(dirPath);
            // If the library scan returned null, this also returns null, so the check below covers
            // both failures.
            Dictionary<string, string> appIDNameDict = GetAppIdNamesDictionary(appIDLibraryDict); // appid, name
            if (appIDNameDict == null)
            {
                return null;
            }
            // We can not have doubles in resulting dict
            Dictionary<string, string> reverseNameIdDict = new();
            // While steam does allow entries with the same name, we can not. Return path and name
            foreach (KeyValuePair<string, string> kvp in appIDNameDict)
            {
                // The lookup uses the directory key, while the name map is keyed by the appid read
                // from inside the manifest, so an entry whose two IDs differ is skipped here.
                if (appIDLibraryDict.TryGetValue(kvp.Key, out string value))
                {
                    // On a repeated name the first library path added is kept and the later one is
                    // only reported.
                    if (!reverseNameIdDict.TryAdd(kvp.Value, value))
                    {
                        ErrorInformer.AddMessage($"Unable to add game with name {kvp.Value} to steam games, as name already exists");
                    }
                }
            };
            return reverseNameIdDict;
        }

        private static Dictionary<string, string> GetAppIdLibraryDictionary(string dirPath)
        {
            // Get the libraryfolders.vdf file from steam directory
            string libraryFile = Misc.AddDirSlash(dirPath) + "libraryfolders.vdf";
            if (!File.Exists(libraryFile))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(libraryFile);
            if(lines.Length == 0)
            {
                return null;
            }
            Dictionary<string, string> appsPath = new();
            string curApp = "";
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are trimmed so the brace tests below match regardless of the file's tab
                // indentation.
                string line = lines[i].Trim();
                if (line == "{")
                {
                    curApp = "";
                }
                else if (line == "}")
                {
                    curApp = "";
                }
                else if (line.Contains("\"path\""))
                {
                    curApp = "";
                    // For a line such as "path"  "D:\\SteamLibrary" the tokens are path and
                    // D:\\SteamLibrary with its escaped backslashes still doubled, which the next
                    // step collapses to single ones.
                    List<string> elements = GetQuotedString(line);
                    if (elements.Count == 2 && elements[0] == "path")
                    {
                        string path = Misc.AddDirSlash(elements[1].Replace("\\\\", "\\"));
                        if (Directory.Exists(path))
                        {
                            // curApp stays empty when the folder does not exist, which makes the
                            // following "apps" block be skipped.
                            curApp = path + "steamapps\\";
                        }
                    }
                }
                else if (line.Contains("\"apps\""))
                {
                    if(curApp != "")
                    {
                        int j = i + 1;
                        // The apps block is consumed here directly, reading ahead from the line
                        // after "apps" until a line containing a closing brace.
                        if (lines[j].Trim() == "{")
                        {                        
                            while (j < lines.Length)
                            {
                                j++;
                                if (lines[j].Contains("}"))
                                {
                                    break;
                                }
                                List<string> elemets = GetQuotedString(lines[j]);
                                if (elemets.Count == 2 && elemets[0] != "")
                                {
                                    // Each line in the block has the app ID as its first token; if
                                    // two libraries list the same ID, the later library overwrites
                                    // the earlier.
                                    appsPath[elemets[0]] = curApp;
                                }
                            }
                        }
                        // Moving i past the consumed block stops the outer loop from reading those
                        // app lines again.
                        i = j;
                        curApp = "";
                    }
                }
            }
            return appsPath;
        }

        private static Dictionary<string, string> GetAppIdNamesDictionary(Dictionary<string, string> appIDLibraryDict)
        {
            if (appIDLibraryDict == null)
            {
                return null;
            }
            Dictionary<string, string> appsNames = new();
            // Parse each app ID from the previously found path
            foreach (KeyValuePair<string, string> appIDkvp in appIDLibraryDict)
            {
                // The manifest name is built from the library folder and the app ID, e.g.
                // appmanifest_123.acf in that steamapps folder.
                string path = appIDkvp.Value + "appmanifest_" + appIDkvp.Key + ".acf";
                if (File.Exists(path))
                {
                    string[] lines = null;
                    try
                    {
                        lines = File.ReadAllLines(path);
                    }
                    catch
                    {
                        ErrorInformer.AddErrorWithTrace($"Couldn't read app information file. Maybe it is corrupted? Skipping.");
                        continue;
                    }
                    if (lines.Length == 0)
                    {
                        continue;
                    }
                    string id = "";
                    string name = "";
                    foreach (string line in lines)
                    {
                        // Matching the quoted key and then checking the first token exactly keeps
                        // other keys whose text merely contains appid from being taken.
                        if (line.Contains("\"appid\""))
                        {
                            List<string> elem = GetQuotedString(line);
                            if (elem.Count == 2)
                            {
                                if (elem[0] == "appid")
                                {
                                    id = elem[1];
                                }
                            }
                        }
                        else if (line.Contains("\"name\""))
                        {
                            List<string> elem = GetQuotedString(line);
                            if (elem.Count == 2)
                            {
                                if (elem[0] == "name")
                                {
                                    name = elem[1];
                                }
                            }
                        }
                        // The scan stops as soon as both values are found, so later "name" keys in
                        // the file are not read.
                        if (id != "" && name != "")
                        {
                            appsNames.Add(id, name);
                            break;
                        }
                    }
                }
            }
            return appsNames;
        }

        private static List<string> GetQuotedString(string source)
        {
            // Get all words wrapped in quotes
            List<string> list = new();
            int pos = 0;
            while (pos < source.Length)
            {
                // Quotes are paired in order from pos, so "a" "b" gives a and b; escaped quotes
                // inside a value are not treated specially.
                int start = source.IndexOf("\"", pos);
                if (start < 0)
                {
                    break;
                }
                start++;
                int end = source.IndexOf("\"", start);
                // An empty pair of quotes gives end equal to start and stops the scan, so no
                // tokens after it are returned.
                if (end <= start)
                {
                    break;
                }
                list.Add(source.Substring(start, end - start));
                pos = end + 1;
            }
            return list;
        }
    }
}
