/*
 * Builds the starting save data for a new account as a Boomlagoon JSONObject with three parts: a
 * HUD block, sound and music settings, and an Objects map of placed tiles. Five fixed buildings go
 * under the keys tile0 to tile4. Every obstacle start position read from ObstacleReference becomes
 * a further key, tile5, tile6 and so on, and nTiles holds the total key count. Each object gets a
 * fresh GUID as its uId, so each call yields new IDs.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using Boomlagoon.JSON;
public class CommonData
{
    /// <summary>
    /// Always returns false; it has no setter or backing field.
    /// </summary>
    static public bool isFBLogin
    {
        get
        {
            return false;
        }
    }
    public static JSONObject CreateUserData()
    {
        JSONObject userData = new JSONObject();
        //Hud
        JSONObject hud = new JSONObject();
        hud.Add("hInfo", new JSONArray { 1, 0, 1000, 1000, 0, 99999, 1 });
        hud.Add("trophies", 1000);
        // The text "null" is stored here, as it is in the ti and sd arrays; it is not a JSON null
        // value.
        hud.Add("shieldActiveTime", "null");
        userData.Add("HUD", hud);
        // Setting
        JSONObject setting = new JSONObject();
        setting.Add("sound", 1);
        setting.Add("music", 1);
        userData.Add("Settings", setting);
        // Objects
        JSONObject objects = new JSONObject();
        // Town Hall
        JSONObject townHall = new JSONObject();
        townHall.Add("ty", 19);
        // In every ti array the first two values are offset by Floor.numXTiles and
        // Floor.numYTiles, read at the moment this method runs.
        townHall.Add("ti", new JSONArray { 20 + Floor.numXTiles, 16 + Floor.numYTiles, 1, 1, false, "null" });
        townHall.Add("uId", System.Guid.NewGuid().ToString());
        JSONObject otherBuilding = new JSONObject();
        otherBuilding.Add("ty", 27);
        otherBuilding.Add("ti", new JSONArray { 18 + Floor.numXTiles, 20 + Floor.numYTiles, 3, 1, false, "null" });
        otherBuilding.Add("uId", System.Guid.NewGuid().ToString());
        // Dart Launcher
        JSONObject dartLauncher = new JSONObject();
        dartLauncher.Add("ty", 24);
        dartLauncher.Add("ti", new JSONArray { 23 + Floor.numXTiles, 24 + Floor.numYTiles, 2, 1, false, "null" });
        dartLauncher.Add("uId", System.Guid.NewGuid().ToString());
        // Air Defence
        JSONObject airDefence = new JSONObject();
        airDefence.Add("ty", 28);
        airDefence.Add("ti", new JSONArray { 8 + Floor.numXTiles, 24 + Floor.numYTiles, 3, 0, false, "null" });
        airDefence.Add("uId", System.Guid.NewGuid().ToString());
        JSONObject bomb = new JSONObject();
        bomb.Add("ty", 13);
        bomb.Add("ti", new JSONArray { 23 + Floor.numXTiles, 20 + Floor.numYTiles, 1, 1, false, "null" });
        JSONArray specialList = new JSONArray();
        specialList.Add("null");
        specialList.Add("null");
        specialList.Add("null");
        // Only the bomb carries an sd list, which holds three "null" text entries.
        bomb.Add("sd", specialList);
        bomb.Add("uId", System.Guid.NewGuid().ToString());

        // The counter is incremented before each use, so the first obstacle key is tile5, right
        // after the fixed tile0 to tile4.
        int obsCnt = 4;//the first tiles are for townhall and the other specific buildings
        int[] iP;
        string tileKey = string.Empty;
        // Covers obstacle type values 2000 to 2013 inclusive, 14 types cast to TileObject.Type;
        // ObstacleReference.Init is one of the calls TextFileManager.UpdateAsset makes for the
        // Obstacles table.
        for (int z = 2000; z <= 2013; ++z )
        {
            iP = ObstacleReference.Get((TileObject.Type)z).initPosition;
            // initPosition is read as flat x,y pairs; for example {3,5,7,9} yields two tiles, at
            // (3,5) and (7,9), before the grid offsets are added.
            for (int k = 0, l = iP.Length; k < l; k+=2)
            {
                ++obsCnt;
                JSONObject tile = new JSONObject();
                tile.Add("ty", z);
                tile.Add("ti", new JSONArray { iP[k] + Floor.numXTiles, iP[k+1] + Floor.numYTiles, 7, 0, false, "null" });
                tile.Add("uId", System.Guid.NewGuid().ToString());
                tileKey = "tile" + obsCnt;
                objects.Add(tileKey, tile);
            }

        }



        objects.Add("tile" + (0), townHall);
        objects.Add("tile" + (1), otherBuilding);
        objects.Add("tile" + (2), dartLauncher);
        objects.Add("tile" + (3), airDefence);
        objects.Add("tile" + (4), bomb);
        // nTiles counts the keys tile0 to tile{obsCnt}: with 10 obstacle positions obsCnt ends at
        // 14 and nTiles is 15; with no positions it is 5.
        objects.Add("nTiles", (obsCnt + 1));

        userData.Add("Objects", objects);
        Debug.Log(userData.ToString());
        return userData;
    }
}
