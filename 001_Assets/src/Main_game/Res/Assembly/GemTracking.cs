/*
 * Collects gem-spending records as JSON objects in a static list until SaveGemUsed drains them
 * into an array. Callers pass one of the static type strings, the gems spent and the gems left.
 */
using UnityEngine;  
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GemTracking : MonoBehaviour
{
	public static string FINISH_BUILDING = "finishBuilding";
	public static string TRAIN_TROOPS_INSTANT = "trainTroop";
    public static string CREATE_SPELL_INSTANT = "createSpell";
    public static string BUY_RESOURCES = "buyResources";
    public static string REQUEST_TROOP_INSTANT = "requestTroop";
    public static string BUY_DECORATION = "buyDecoration";
    public static string BOOST = "boost";
    public static string HEAL_HEROES = "healHeroes";
    public static string UPGRATE_UNITS = "upgradeUnit";
    public static string BUY_SHIELDS = "buyShield";
    public static string BUY_CARPENTER = "buyCarpenter";
    public static string BUY_USERNAME = "buyUsername";
    public static string ADD_PEARL_FROM_AUTOTAP = "PearlFromAutoTapTest";
    

    static JSONObject jsonData;
    static JSONArray arr;
    static List<JSONObject> listGemUSed = new List<JSONObject>();

    public static JSONArray SaveGemUsed()
    {
        // A new array is built and the list is cleared, so each record is returned only once. A
        // second call with nothing added gives an empty array.
        arr = new JSONArray();
        for (int i = 0; i < listGemUSed .Count; i++)
        {
            arr.Add(listGemUSed[i]);
        }
        listGemUSed.Clear();
        return arr;
    }

    public static void AddGemUsed(string type, int usedGem, int currentGem, string extraData = "")
    {
        // Each record has the keys type, spent, rest and info, and info defaults to an empty
        // string.
        jsonData = new JSONObject();
        jsonData.Add("type", type);
        jsonData.Add("spent", usedGem);
        jsonData.Add("rest", currentGem);
        jsonData.Add("info", extraData);
        listGemUSed.Add(jsonData);
    }

    public static void Clear()
    {
        listGemUSed.Clear();
    }
}
