/*
 * Keeps the player's game state in static fields and drives saving and loading it through the
 * server connector. RepeatSave starts a timer that calls CheckShouldSave every SAVE_INTERVAL
 * seconds, and that call sends either a changes-only save or a full save when the screen state
 * allows it. LoadData checks the server document's UserId against the logged-in account, then
 * hands each JSON section to its manager and drops the cached user. A cached copy of the user is
 * stored as serialized bytes: CacheUserData fills it, UpdateCacheData patches it, and Save or
 * SaveWithCallback set shouldCacheData to request it.
 */
using System;
using UnityEngine;
using Sfs2X;
using Sfs2X.Util;
using Boomlagoon.JSON;

public class GameData : MonoBehaviour
{
    public static bool isShaking = false;
    public static bool shouldSave = true;
    public static bool shouldCacheData = false;
    /// <summary>
    /// Backing store for cacheUser, holding the user's JSON text as bytes; every read of cacheUser
    /// parses a fresh JSONObject, so edits to a returned object only persist once it is assigned
    /// back.
    /// </summary>
    private static ByteArray mCacheUser;

    public static JSONObject pauseData;
    public static JSONObject resumeData;

    public static JSONObject user { get; set; }
    
    /// <summary>
    /// Null round-trips as null, and any other value is stored as its ToString text.
    /// </summary>
    public static JSONObject cacheUser 
    { 
        get 
        {
            if (mCacheUser == null)
            {
                return null;
            }
            else
            {
                return JSONObject.Parse(Utils.FromByteArray(mCacheUser));
            }
        }
        set 
        {
            if (value == null)
            {
                mCacheUser = null;
            }
            else
            {
                mCacheUser = Utils.ToByteArray(value.ToString());
            }
        }
    }

    public static string mGA_ERROR = String.Empty;
    public static string GA_ERROR
    {
        get
        {
            return mGA_ERROR;
        }
        set
        {
            mGA_ERROR = value;
        }
    }

    public void Start()
    {
    }

    //	==========================================
    //		SAVE/LOAD
    //	==========================================
    public void RepeatSave()
    {        
        // The IsInvoking guard stops a second call from starting a second repeating timer, which
        // would double the save rate.
        if (!IsInvoking("CheckShouldSave"))
            InvokeRepeating("CheckShouldSave", 
                                (float)GameConstants.SAVE_INTERVAL, 
                                (float) GameConstants.SAVE_INTERVAL);
    }
    
    public static bool forceSaveHistory = false;

    public static bool ShouldSaveHistory()
    {
        // True when forced, when nothing has been saved yet, or when more than
        // SAVE_HISTORY_MINUTES of server time have passed; e.g. with a 30-minute setting and a
        // last save 31 minutes ago it returns true.
        bool ret = (!forceSaveHistory && (!lastSavedHistory.HasValue || SFSConnector.GetCurrentServerTime().Subtract(lastSavedHistory.Value).TotalMinutes > GameConstants.SAVE_HISTORY_MINUTES)) || forceSaveHistory;
        // A true result records the current server time and clears the force flag, so the call
        // uses up the permission and a repeat call inside the window returns false.
        if (ret)
        {
            lastSavedHistory = SFSConnector.GetCurrentServerTime();
            forceSaveHistory = false;
        }       
        
        return ret;
    }

    public static string GenerateResumeData()
    {
        resumeData = new JSONObject();
        // Buildings are generated before Units is added, and the returned string is whatever
        // resumeData holds once both steps have run.
        ObjectManager.GenerateResumeBuildings();
        resumeData.Add("Units", UnitTrainingManager.Save());
        return resumeData.ToString();
    }

    public static DateTime? lastSavedHistory = null;
    public void CheckShouldSave()
    {
        // Timer ticks do nothing while saving is disabled, off the game screen, viewing another
        // player, fighting, or in edit mode.
        if (shouldSave && Global.isOnGameScreen && !Global.isViewingOther && !Global.isOnFightScreen && !Global.isEditMode)
        {
            if (GameConstants.ENABLE_SAVE_CHANGES_ONLY)
            {
                SaveChangesOnly(true, false);
            }
            else
            {
                Save(true, false);
            }                                 
        }
    }

    public static void EnableSaveGame()
    {
        shouldSave = true;
    }

    public static void DisableSaveGame()
    {
        shouldSave = false;
    }

    public void StopRepeatSave()
    {
        CancelInvoke("CheckShouldSave");
    }

    public void SaveChangesOnly(bool clearNotification = true, bool shouldCache = false) // Only send changes
    {
        // Skips the save while viewing another player, off a loaded game screen, or while a
        // purchase callback is pending.
        if(!Global.isViewingOther && Director.Instance.IsGameScreen() && 
           Global.isScreenLoaded  && !SFSConnector.Self.isWaitingPurchaseCallback)
        {
            if (clearNotification)
            {
                Manager.notificationManager.ClearNotification();
            }

            // The callback and error handler are passed as method names on this gameObject, so
            // renaming SaveCallBack or HandleErrorParse silently breaks them.
            SFSConnector.Self.SaveChanges(gameObject, "SaveCallBack", "HandleErrorParse");
        }
    }

    public void Save(bool clearNotification = true, bool shouldCache = false)
    {
        if(!Global.isViewingOther && Director.Instance.IsGameScreen() && 
           Global.isScreenLoaded  && !SFSConnector.Self.isWaitingPurchaseCallback)
        {
            if (clearNotification)
            {
                Manager.notificationManager.ClearNotification();
            }

            if (shouldCache)
            {
                // Only sets the flag; CacheUserData is what clears it again.
                shouldCacheData = true;
            }
            
            SFSConnector.Self.Save(gameObject, "SaveCallBack", "HandleErrorParse");
        }
    }

    /// <summary>
    /// Unlike Save, this does not wait on a pending purchase callback and never clears
    /// notifications, and it reports to the caller's handler and method names.
    /// </summary>
    public void SaveWithCallback(GameObject handler, string callback, string errorCallback, bool shouldCache = false)
    {
        if (!Global.isViewingOther && Director.Instance.IsGameScreen() &&
            Global.isScreenLoaded)
        {
            if (shouldCache)
            {
                shouldCacheData = true;
            }

            SFSConnector.Self.Save(handler, callback, errorCallback);
        }        
    }

    private void SaveCallBack()
    {
    }    

    public void LoadedData()
    {
    }


    void HandleErrorParse(int error)
    {
        // Turns the server error code into text and shows it as red fly text at the origin.
        HUDRoot.Instance.AddFlyText(
            Vector3.zero,
            ServerError.ToString(error),
            Color.red,
            0f,
            3f,
            false);
    }

    public static bool IsCachedUser()
    {
        return (cacheUser != null);
    }

    public static void ResetStatic()
    {
        cacheUser = null;
    }

    /// <summary>
    /// Requires a cached user holding a clanUnits object with an occupied count and a units array,
    /// otherwise the first Add or GetInt dereferences null.
    /// </summary>
    public static void UpdateCacheData(JSONObject hudUser, JSONObject units, JSONObject usedClanUnit, JSONArray achievements, JSONObject campaigns)
    {   
        JSONObject oldUser = cacheUser;
        oldUser.Add("HUD", hudUser);
        oldUser.Add("Units", units);
        oldUser.Add("Achievement", achievements);
        oldUser.Add("Campaigns", campaigns);
        // Reading cacheUser again parses a second, separate copy, so clanUnit is edited on its own
        // and only reaches oldUser when it is added back further down.
        JSONObject clanUnit = cacheUser.GetObject("clanUnits");
        int usedClanUnitOccupy = usedClanUnit.GetInt("occupied");
        // Occupied space shrinks by the amount used; e.g. a stored 20 with 5 used gives 15.
        clanUnit.Add("occupied", (double)(clanUnit.GetInt("occupied") - usedClanUnitOccupy));
        // Remove donated units
        JSONArray units2 = usedClanUnit.GetArray("units");
        JSONArray clanUnits = clanUnit.GetArray("units");
        JSONArray newClanUnits = new JSONArray();
        if (units2.Length == 0) // Nothing changes
        {
            newClanUnits = clanUnits;
        }
        else
        {
            // Each stored stack loses the counts of every used entry with the same type and level;
            // e.g. a stack of 4 with used entries of 1 and 2 keeps 1, and a stack that reaches 0
            // or below is dropped.
            for (int j = 0; j < clanUnits.Length; j++)
            {
                JSONObject cUnit = clanUnits[j].Obj;
                int num = cUnit.GetInt("num");
                for (int i = 0; i < units2.Length; i++) // Units we need to remove
                {
                    JSONObject unit2 = units2[i].Obj;
                    if (cUnit.GetInt("type") == unit2.GetInt("type") && cUnit.GetInt("level") == unit2.GetInt("level"))
                    {
                        num -= unit2.GetInt("num");
                    }
                }
                if (num > 0)
                {
                    cUnit.Add("num", (double)num);
                    newClanUnits.Add(cUnit);
                }
            }
        }
        clanUnit.Add("units", newClanUnits);
        oldUser.Add("clanUnits", clanUnit);
        // Assigning back re-serializes the patched copy into the byte store.
        cacheUser = oldUser;
    }

    public static void CacheUserData(JSONObject data)
    {
        cacheUser = data;
        shouldCacheData = false;
    }
    
    public void LoadData(JSONObject gameData)
    {
        ClanCastle.ResetStaticVars();

        string userId = gameData.GetString("UserId");

        // An empty UserId skips the ownership check; a mismatch after trimming logs, triggers
        // out-of-sync handling and returns before any state is touched.
        if (userId != String.Empty && userId.Trim() != AccountManager.userId.Trim())
        {
            Debug.LogError("gameData is not yours --dataId:" + userId + "--userId:" + AccountManager.userId);
            Singleton<LogManager>.Instance.WriteLog(LogManager.Type.GAME, SFSConnector.GetCurrentServerTime(),
                                                    "Out Of Sync - gameData is not yours --dataId:" + userId + "--userId:" + AccountManager.userId);

            SFSConnector.Self.HandleOutOfSync();
            return;
        }
        
        Debug.Log("gameDataId: " + userId);

        user = gameData;
        ObstacleManager.LoadData(gameData.GetString("ObstacleRespawn"), gameData.GetString("BOPRespawn"), gameData.ContainsKey("BOPRespawn"));

        if (gameData.ContainsKey("news"))
        {
            AccountManager.SetLastNewsTime(gameData.GetString("news"));
        }
        else
        {
            AccountManager.SetLastNewsTime("null");
        }
        
        string lastRead = gameData.GetString("lastReadMes");

        // An empty value clears the marker; otherwise the stored time is only replaced when it is
        // null or older than the server's, so it never moves backwards.
        if (lastRead == String.Empty)
            UIClanChat.lastReadMessage = null;
        else if(UIClanChat.lastReadMessage != null && UIClanChat.lastReadMessage < Utils.ConvertStringToTime(lastRead))
            UIClanChat.lastReadMessage = Utils.ConvertStringToTime(lastRead);
        else if (UIClanChat.lastReadMessage == null)
            UIClanChat.lastReadMessage = Utils.ConvertStringToTime(lastRead);

        JSONObject userSettings = gameData.GetObject("Settings");
        if (userSettings != null)
        {
            UIPopupSetting.LoadData(userSettings);
        }

        JSONObject unitData = gameData.GetObject("Units");
        if (unitData != null)
        {
            UnitTrainingManager.LoadData(unitData);
        }
        else
        {
            // Missing unit data clears training state instead of keeping the previous player's
            // units.
            UnitTrainingManager.ClearData();
        }

        JSONObject buildingData = gameData.GetObject("Objects");
        if (buildingData != null)
        {
            ObjectManager.LoadData(buildingData);
        }

        JSONObject HUDData = gameData.GetObject("HUD");
        if (HUDData != null)
        {
            HUDUser.Instance.LoadData(HUDData);
        }

        JSONObject clanUnitData = gameData.GetObject("clanUnits");
        if (clanUnitData != null)
        {
            ClanCastle.LoadData(clanUnitData);
        }

        JSONObject shieldData = gameData.GetObject("Shields");

        if (shieldData != null)
        {
            HUDUser.Instance.LoadShield(shieldData);
        }
        else
        {
            // With no shield section, any running shield cooldown is removed.
            HUDUser.Instance.RemoveShieldCooldown();
        }

        JSONObject campaignsData = gameData.GetObject("Campaigns");

        // Campaign data is passed on even when the section is missing and campaignsData is null.
        CampaignManager.LoadData(campaignsData);        

        JSONArray achievementData = gameData.GetArray("Achievement");
        UIAchievements.LoadAchievement(achievementData);

        // A full load invalidates the cache, so IsCachedUser reports false until CacheUserData
        // runs again.
        cacheUser = null;       

        // Chapter loading locks on ChapterManager's Type object, so it is serialized with any
        // other code taking that same lock.
        lock (typeof (ChapterManager))
        {
            ChapterManager.Load(gameData.GetObject("ChapterManager"));
        }
    }

    /// <summary>
    /// Loads only buildings, HUD, units, clan units and shields: no ownership check, no assignment
    /// to user, no settings, campaigns, chapters or cache reset, and buildings load before HUD and
    /// units.
    /// </summary>
    public void LoadPlayerData(JSONObject gameData)
    {
        ClanCastle.ResetStaticVars();      

        JSONObject buildingData = gameData.GetObject("Objects");
        if (buildingData != null)
        {
            ObjectManager.LoadData(buildingData);
        }

        JSONObject HUDData = gameData.GetObject("HUD");
        if (HUDData != null)
        {
            HUDUser.Instance.LoadData(HUDData);
        }

        JSONObject unitData = gameData.GetObject("Units");
        if (unitData != null)
        {
            UnitTrainingManager.LoadData(unitData);
        }
        else
        {
            UnitTrainingManager.ClearData();
        }

        JSONObject clanUnitData = gameData.GetObject("clanUnits");
        if (clanUnitData != null)
        {
            ClanCastle.LoadData(clanUnitData);
        }

        JSONObject shieldData = gameData.GetObject("Shields");

        if (shieldData != null)
        {
            HUDUser.Instance.LoadShield(shieldData);
        }
        else
        {
            HUDUser.Instance.RemoveShieldCooldown();
        }

        JSONObject achievementData = gameData.GetObject("Achievement");        
    }
}
