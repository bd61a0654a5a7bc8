/*
 * Manages game data tables and local files. Tables come from the server JSON or the bundled
 * Resources; LZW-compressed copies are kept for checksums, and text and byte files are read and
 * written under Application.persistentDataPath. UpdateAsset is the entry point: it saves language
 * tables to disk and passes each of the other tables to its matching reference Init method.
 * GetAssetChecksum then hashes what UpdateAsset stored, in _TextFiles order. The remaining methods
 * are file helpers that return an empty string, null or false instead of throwing, and the muted
 * chat player list is kept as one comma-separated file.
 */
using System;
using System.IO;
using Boomlagoon.JSON;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
class TextFileManager
{
    /// <summary>
    /// Only COMBAT_UNIT exists; LoadText returns empty text for any value it has no case for.
    /// </summary>
    public enum FileType
    {
        COMBAT_UNIT
    }

    /// <summary>
    /// Keys in this list are kept as files on disk instead of in _TextFileData.
    /// </summary>
    static private readonly string[] _Languages = new string[] { "Arab", "ArabFilterWords", "English", "EnglishFilterWords" };
    /// <summary>
    /// Position matters here, because GetAssetChecksum indexes _TextResources with the same index;
    /// both arrays must keep the same names in the same order.
    /// </summary>
    static private readonly string[] _TextFiles = new string[] {"Achievements", "Arab", "ArmyBuildings", "Bundles", "CampaignReference"
                                                   , "CombatUnits", "Decorations", "DefensiveBuildingLevel",
                                                   "DefensiveBuildings", "English", "Obstacles", "OtherBuildings",
                                                   "ResourceBuildings", "Setting", "SpellLevels", "Spells", "TownHallLevel",
                                                   "Trophy", "UnitLevels", "ArabFilterWords", "EnglishFilterWords", "LeagueData", "HeroSkills", "Setting_android", "Setting_ios"};
    /// <summary>
    /// Holds the same 25 names as _TextFiles, except that DefensiveBuildings comes before
    /// DefensiveBuildingLevel and Spells comes before SpellLevels. UpdateAsset walks this order, so
    /// those base tables reach their Init before their level tables.
    /// </summary>
    static private readonly string[] _TextFilesReadOrder = new string[] {"Achievements", "Arab", "ArmyBuildings", "Bundles", "CampaignReference"
                                                               , "CombatUnits", "Decorations",
                                                               "DefensiveBuildings", "DefensiveBuildingLevel", "English", "Obstacles", "OtherBuildings",
                                                               "ResourceBuildings", "Setting", "Spells", "SpellLevels", "TownHallLevel",
                                                               "Trophy", "UnitLevels", "ArabFilterWords", "EnglishFilterWords", "LeagueData", "HeroSkills", "Setting_android", "Setting_ios"};
    /// <summary>
    /// Stays null until UpdateAsset runs its non-admin path; after that it holds each non-language
    /// table as LZW-compressed text, keyed by name.
    /// </summary>
    static private JSONObject _TextFileData = null;
    static private readonly string[] _TextResources = new string[] {"Datafiles/Achievements","Datafiles/Arab", "Datafiles/ArmyBuildings"
                                                             , "Datafiles/Bundles", "Datafiles/CampaignReference", "Datafiles/CombatUnits"
                                                             , "Datafiles/Decorations", "Datafiles/DefensiveBuildingLevel",
                                                             "Datafiles/DefensiveBuildings", "Datafiles/English", "Datafiles/Obstacles"
                                                             , "Datafiles/OtherBuildings", "Datafiles/ResourceBuildings",
                                                             "Datafiles/Setting", "Datafiles/SpellLevels", "Datafiles/Spells",
                                                             "Datafiles/TownHallLevel", "Datafiles/Trophy", "Datafiles/UnitLevels","Datafiles/ArabFilterWords","Datafiles/EnglishFilterWords", "Datafiles/LeagueData", "Datafiles/HeroSkills","Datafiles/Setting_android", "Datafiles/Setting_ios"};

    static private readonly string _MuteChatPlayerIds = "MuteChatPlayerIds";
    /// <summary>
    /// A project-relative folder under Resources/DatafilesEncrypt, used only by PrepareEncryptData
    /// as a full path.
    /// </summary>
    private static string basePath = "Assets/ProjectFiles/Resources/DatafilesEncrypt/";
    /// <summary>
    /// Evaluated once, when the class is first used; every relative file name below is appended to
    /// it.
    /// </summary>
    private static string filePath = Application.persistentDataPath + "/";
    /// <summary>
    /// The expected Utils.Md5Sum of the bundled text, which LoadText checks against.
    /// </summary>
    private static string unitMD5 = "7d72b4bc012925a2447ac88e8efb5d80";

    /// <summary>
    /// Set only on the web-admin path of UpdateAsset, which stores the server JSON here without
    /// processing it.
    /// </summary>
    public static JSONObject assetData = null;

    /// <summary>
    /// Returns one Utils.Md5Sum per _TextFiles entry, in that order. It returns an empty array if
    /// UpdateAsset has not yet filled _TextFileData or if any step throws.
    /// </summary>
    public static JSONArray GetAssetChecksum()
    {
        // Web player builds skip hashing and return one empty string per table, which keeps the
        // array length the same.
        if (Application.isWebPlayer)
        {
            string[] t1 = new string[_TextFiles.Length];
            for (int k = 0, l = _TextFiles.Length; k < l; ++k)
            {
                t1[k] = string.Empty;
            }
            return new JSONArray(t1);
        }
        try
        {
            if (_TextFileData == null)
            {
                return new JSONArray();
            }
            else
            {
                string[] strList = new string[_TextFiles.Length];
                for (int k = 0, l = _TextFiles.Length; k < l; ++k)
                {
                    string t = string.Empty;
                    string key = _TextFiles[k];
                    // A language table is hashed from its saved file, which holds the
                    // ProcessLanguageData output. The raw bundled asset is used only when no such
                    // file exists.
                    if (_Languages.Contains(key))
                    {
                        if (Exist(key))
                        {
                            t = LoadFromFile(key);
                        }
                        else
                        {
                            TextAsset asset = (TextAsset)Resources.Load(_TextResources[k]);
                            if (asset != null)
                                t = asset.text;
                            else
                                t = string.Empty;
                        }
                    }
                    else
                    {
                        // Hashes the decompressed text as it was before UpdateAsset turned escape
                        // sequences into real tabs and newlines.
                        t = LZWCompression.Decompress(_TextFileData.GetString(key));
                    }
                    strList[k] = Utils.Md5Sum(t);
                }
                return new JSONArray(strList);
            }
        }
        catch
        {
            Debug.Log("Failed to generate MD5 checksum!");
        }
        return new JSONArray();
    }

    /// <summary>
    /// Returns true once every table has been handled. On an exception it logs and returns false,
    /// and _TextFileData then holds only the tables handled before the failure.
    /// </summary>
    public static bool UpdateAsset(JSONObject jsonData)
    {
        // Web admins only keep the JSON in assetData; no table is saved or initialised.
        if (AccountManager.isWebAdmin)
        {
            assetData = jsonData;
            return true;
        }
        try
        {
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // Reset on each call, so the checksums reflect only this update.
            _TextFileData = new JSONObject();
            for (int i = 0, j = _TextFilesReadOrder.Length; i < j; ++i)
            {
                string key = _TextFilesReadOrder[i];
                {
                    string data = jsonData != null && jsonData.ContainsKey(key) ? jsonData.GetString(key) : null;
                    // && binds before ||, so a bundled asset is loaded only when the server sent
                    // nothing for the key. The key must also be either a non-language table or a
                    // filter-word table with no saved file. Arab and English without server data
                    // therefore keep their existing file untouched.
                    TextAsset asset = string.IsNullOrEmpty(data) && (!_Languages.Contains(key) || key.EndsWith("FilterWords") && !Exist(key)) ? Resources.Load("Datafiles/" + key) as TextAsset : null;
                    if (asset != null) data = asset.text;
                    if (!string.IsNullOrEmpty(data))
                    {
                        if (_Languages.Contains(key))
                        {
                            SaveToFile(key, Utils.ProcessLanguageData(data));
                        }
                        else
                        {
                            // The compressed copy is taken before unescaping, so GetAssetChecksum
                            // hashes the text as received.
                            _TextFileData.Add(key, LZWCompression.Compress(data));
                            // Turns the two-character sequences backslash-t,
                            // backslash-r-backslash-n and backslash-n into a real tab and
                            // newlines. The CR-LF pair is replaced first; replacing backslash-n
                            // first would leave a stray backslash-r before each newline.
                            data = data.Replace("\\t", "\t").Replace("\\r\\n", "\n").Replace("\\n", "\n");
                            // Setting and Setting_ios have no case here, so they are only stored
                            // compressed for the checksums.
                            switch (key)
                            {
                                case "Bundles":
                                    // Bundles is the one non-language table that is also written
                                    // to disk, in its unescaped form.
                                    SaveToFile(key, data);
                                    break;
                                case "ResourceBuildings":
                                    ResourceBuildingReference.Init(data);
                                    break;
                                case "ArmyBuildings":
                                    ArmyBuildingReference.Init(data);
                                    break;
                                case "OtherBuildings":
                                    OtherBuildingReference.Init(data);
                                    break;
                                case "CombatUnits":
                                    SoldierReference.Init(data);
                                    break;
                                case "UnitLevels":
                                    SoldierLevelReference.Init(data);
                                    break;
                                case "DefensiveBuildings":
                                    DefensiveBuildingReference.Init(data);
                                    break;
                                case "DefensiveBuildingLevel":
                                    DefensiveBuildingLevelReference.Init(data);
                                    break;
                                case "TownHallLevel":
                                    TownHallLevelReference.Init(data);
                                    break;
                                case "Decorations":
                                    DecorationReference.Init(data);
                                    break;
                                case "Spells":
                                    SpellReference.Init(data);
                                    break;
                                case "SpellLevels":
                                    SpellLevelReference.Init(data);
                                    break;
                                case "Obstacles":
                                    ObstacleReference.Init(data);
                                    break;
                                case "Achievements":
                                    AchievementReference.Init(data);
                                    break;
                                case "CampaignReference":
                                    CampaignReference.Init(data);
                                    break;
                                case "Trophy":
                                    TrophyReference.Init(data);
                                    break;
                                case "Setting_android":
                                    GameConstants.Init(data);
                                    break;
                                case "LeagueData":
                                    LeagueReference.Init(data);
                                    break;
                                case "HeroSkills":
                                    HeroSkillReference.Init(data);
                                    break;

                            }
                        }
                    }
                }
            }
            // Called once, after every table in the loop has been handled.
            BuildingReference.InitShield();
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("Cannot update data! " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Writes the LZW-compressed bundled CombatUnits text to basePath, the
    /// Resources/DatafilesEncrypt folder that LoadText reads from, instead of to
    /// persistentDataPath.
    /// </summary>
    public static void PrepareEncryptData()
    {
        TextAsset f = (TextAsset)Resources.Load("Datafiles/CombatUnits", typeof(TextAsset));
        SaveToFile(basePath + "CombatUnits.txt", LZWCompression.Compress(f.text), true);
    }
    /// <summary>
    /// Writes under persistentDataPath unless isFullPath is set, and returns false instead of
    /// throwing on failure.
    /// </summary>
    public static bool SaveToFile(string fileName, string dataStr, bool isFullPath = false)
    {
        try
        {
            File.WriteAllText(isFullPath ? fileName : filePath + fileName, dataStr);
            return true;
        }
        catch (Exception ex)
        {
            Debug.Log("Failed to write file: " + ex);
            if (LogManager.Instance != null)
            {
                // The exception text is flattened to one line, with newlines turned into ';' and
                // carriage returns into spaces, and the file name is appended after ' | '.
                LogManager.Instance.WriteLog(9, SFSConnector.GetCurrentServerTime(), ex.ToString().Replace("\n", ";").Replace("\r", " ") + " | " + fileName, null);
            }
            return false;
        }
    }

    /// <summary>
    /// Loads a bundled DatafilesEncrypt text and returns it only if its Utils.Md5Sum equals
    /// unitMD5. Otherwise it sets Global.sourceFileChanged and returns an empty string.
    /// </summary>
    public static string LoadText(string fileName, FileType fType)
    {
        TextAsset f = (TextAsset)Resources.Load("DatafilesEncrypt/" + fileName, typeof(TextAsset));
        // The computed hash is kept so that a mismatch can be logged with it.
        string legacy = Utils.Md5Sum(f.text);
        string fileContent = string.Empty;
        switch (fType)
        {
            case FileType.COMBAT_UNIT:
                if (Utils.Md5Sum(f.text) == unitMD5)
                {
                    Debug.Log("------------file is correct, use it");
                    fileContent = f.text;
                }
                else
                {
                    Debug.Log("file is not correct " + legacy);
                    Global.sourceFileChanged = true;
                }
                break;
        }
        return fileContent;
    }

    public static bool Exist(string fileName)
    {
        return File.Exists(filePath + fileName);
    }
    /// <summary>
    /// Returns an empty string on any read failure, so a missing file and an empty file look the
    /// same to callers such as SaveFileMager.LoadData.
    /// </summary>
    public static string LoadFromFile(string fileName)
    {
        try
        {
            return File.ReadAllText(filePath + fileName);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Errors are swallowed, and a missing file is simply skipped.
    /// </summary>
    public static void Delete(string fileName)
    {
        try
        {
            if (File.Exists(filePath + fileName))
            {
                File.Delete(filePath + fileName);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Works like SaveToFile but for bytes, and failures are only logged to the console.
    /// </summary>
    public static bool SaveBytes(string fileName, Byte[] data, bool isFullPath = false)
    {
        try
        {
            File.WriteAllBytes(isFullPath ? fileName : filePath + fileName, data);
            return true;
        }
        catch (Exception ex)
        {
            Debug.Log("Failed to write file: " + ex);
            return false;
        }
    }
    /// <summary>
    /// Returns null when the file is missing or cannot be read.
    /// </summary>
    public static Byte[] LoadBytes(string fileName)
    {
        try
        {
            return File.ReadAllBytes(filePath + fileName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Leaves an empty file behind, which LoadMutedPlayerIds reads as an empty list.
    /// </summary>
    public static void ClearMutePlayers()
    {
        SaveToFile(_MuteChatPlayerIds, string.Empty);
    }

    public static List<string> LoadMutedPlayerIds()
    {
        var list = new List<string>();
        if (Exist(_MuteChatPlayerIds))
        {
            var str = LoadFromFile(_MuteChatPlayerIds);
            // Empty pieces are skipped, so "a,,b" or a trailing comma yields only a and b.
            var t = str.Split(',');
            for (int i = 0; i < t.Length; ++i)
            {
                if (t[i] != string.Empty)
                {
                    list.Add(t[i]);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Joins the IDs with commas and no trailing comma, so [a,b] becomes "a,b". An ID that contains
    /// a comma would be split on load, and an empty list writes an empty file.
    /// </summary>
    public static void SaveMutedPlayerIds(List<string> list)
    {
        string str = string.Empty;
        for (int i = 0; i < list.Count; ++i)
        {
            if (i == list.Count - 1)
            {
                str += list[i];
            }
            else
            {
                str += list[i] + ",";
            }
        }
        SaveToFile(_MuteChatPlayerIds, str);
    }
}
