/*
 * Keeps campaign progress as CampaignData entries whose loot and star counts are held XORed with
 * UnitTrainingManager.random, so that key must stay the same while entries hold values. LoadData
 * parses saved comma-separated records into a temporary userCampaigns list. It then builds
 * listCampaigns with one entry per reference campaign, using the saved values where a record
 * exists and reference defaults otherwise. UpdateCampaignData records battle results, unlocks the
 * next campaign and reports the star total. Save writes only unlocked entries, in the field order
 * LoadData parses.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using DarkTonic.MasterAudio;
using UnityEngine;

public class CampaignData
{
	public int type;

	public string displayName;

	public int requireToUnlock;

	private int mLootableGold;

	private int mLootableWater;

	private int mLootableDarkWater;

	private int mGainedStar;

	public bool isUnlock;

	/// <summary>
	/// The same XOR in get and set restores the value: with key 7, 100 is stored as 99 and read
	/// back as 100.
	/// </summary>
	public int lootableGold
	{
		get
		{
			return mLootableGold ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableGold = value ^ UnitTrainingManager.random;
		}
	}

	public int lootableWater
	{
		get
		{
			return mLootableWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableWater = value ^ UnitTrainingManager.random;
		}
	}

	public int lootableDarkWater
	{
		get
		{
			return mLootableDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableDarkWater = value ^ UnitTrainingManager.random;
		}
	}

	public int gainedStar
	{
		get
		{
			return mGainedStar ^ UnitTrainingManager.random;
		}
		set
		{
			mGainedStar = value ^ UnitTrainingManager.random;
		}
	}

	public CampaignData(int aType, string aDisplayName, int aRequireToUnlock, int aLootableGold, int aLootableWater, int aLootableDarkWater, bool aIsUnlock, int aGainedStar)
	{
		type = aType;
		displayName = aDisplayName;
		requireToUnlock = aRequireToUnlock;
		lootableGold = aLootableGold;
		lootableWater = aLootableWater;
		lootableDarkWater = aLootableDarkWater;
		isUnlock = aIsUnlock;
		gainedStar = aGainedStar;
	}

	/// <summary>
	/// Used for parsed save records, which carry no name; SetCampaign copies them into the full
	/// constructor with the reference name and unlock requirement.
	/// </summary>
	public CampaignData(int aType, int aLootableGold, int aLootableWater, int aLootableDarkWater, bool aIsUnlock, int aGainedStar)
	{
		type = aType;
		displayName = string.Empty;
		requireToUnlock = 1;
		lootableGold = aLootableGold;
		lootableWater = aLootableWater;
		lootableDarkWater = aLootableDarkWater;
		isUnlock = aIsUnlock;
		gainedStar = aGainedStar;
	}

	/// <summary>
	/// The bool is written as True or False, which bool.Parse in LoadData accepts.
	/// </summary>
	public string Save()
	{
		return type + "," + lootableGold + "," + lootableWater + "," + lootableDarkWater + "," + isUnlock + "," + gainedStar;
	}
}
public class CampaignManager : MonoBehaviour
{
	public static List<CampaignData> userCampaigns = new List<CampaignData>();

	public static List<CampaignData> listCampaigns = new List<CampaignData>();

	/// <summary>
	/// Loot is replaced outright, but stars only rise: stored 2 and new 1 keeps 2.
	/// </summary>
	public static void UpdateCampaignData(int campType, int aLootableGold, int aLootableWater, int aLootableDarkWater, int aGainedStar)
	{
		int num = 0;
		for (int i = 0; i < listCampaigns.Count; i++)
		{
			CampaignData campaignData = listCampaigns[i];
			if (campaignData.type == campType)
			{
				campaignData.lootableGold = aLootableGold;
				campaignData.lootableWater = aLootableWater;
				campaignData.lootableDarkWater = aLootableDarkWater;
				if (aGainedStar > campaignData.gainedStar)
				{
					campaignData.gainedStar = aGainedStar;
				}
				if (campaignData.gainedStar > 0)
				{
					CampaignData campaignData2 = Get(campaignData.type + 1);
					// The next type is unlocked only if it is still locked, so its earned stars
					// are not reset to 0.
					if (campaignData2 != null && !campaignData2.isUnlock)
					{
						campaignData2.isUnlock = true;
						campaignData2.gainedStar = 0;
					}
				}
			}
			// Summed over every entry, not only the updated one, giving the total stars across all
			// campaigns.
			num += campaignData.gainedStar;
		}
		UIAchievements.UpdateTrophyBuildingAchievement(1, num);
	}

	/// <summary>
	/// A saved record wins; otherwise reference defaults are used, with types 1 and 2 unlocked and
	/// 0 stars.
	/// </summary>
	private static CampaignData SetCampaign(int uType)
	{
		for (int i = 0; i < userCampaigns.Count; i++)
		{
			if (userCampaigns[i].type == uType)
			{
				CampaignReference campaignReference = CampaignReference.Get(uType);
				return new CampaignData(userCampaigns[i].type, campaignReference.displayName, campaignReference.requireToUnlock, userCampaigns[i].lootableGold, userCampaigns[i].lootableWater, userCampaigns[i].lootableDarkWater, userCampaigns[i].isUnlock, userCampaigns[i].gainedStar);
			}
		}
		CampaignReference campaignReference2 = CampaignReference.Get(uType);
		return new CampaignData(campaignReference2.type, campaignReference2.displayName, campaignReference2.requireToUnlock, campaignReference2.lootableGold, campaignReference2.lootableWater, campaignReference2.lootableDarkWater, campaignReference2.type == 1 || campaignReference2.type == 2, 0);
	}

	public static void UnlockMap(int campType)
	{
		for (int i = 0; i < listCampaigns.Count; i++)
		{
			CampaignData campaignData = listCampaigns[i];
			if (campaignData.type == campType)
			{
				campaignData.isUnlock = true;
			}
		}
	}

	public static void LoadData(JSONObject j)
	{
		listCampaigns.Clear();
		// userCampaigns is filled only here and set to null at the end, so SetCampaign works only
		// inside LoadData.
		userCampaigns = new List<CampaignData>();
		if (j != null)
		{
			JSONArray array = j.GetArray("campaignData");
			for (int i = 0; i < array.Length; i++)
			{
				// Each record has six fields: type, gold, water, dark water, unlock flag and
				// stars.
				string[] array2 = array[i].Str.Split(","[0]);
				userCampaigns.Add(new CampaignData(int.Parse(array2[0]), int.Parse(array2[1]), int.Parse(array2[2]), int.Parse(array2[3]), bool.Parse(array2[4]), int.Parse(array2[5])));
			}
		}
		// Types are built as 1 to the reference count, which assumes reference types are numbered
		// consecutively from 1.
		for (int j2 = 0; j2 < CampaignReference.listCampaigns.Count; j2++)
		{
			listCampaigns.Add(SetCampaign(j2 + 1));
		}
		userCampaigns = null;
	}

	/// <summary>
	/// Returns null after logging when no entry has the type, so callers must check.
	/// </summary>
	public static CampaignData Get(int aType)
	{
		for (int i = 0; i < listCampaigns.Count; i++)
		{
			if (listCampaigns[i].type == aType)
			{
				return listCampaigns[i];
			}
		}
		Utils.Log("CANT FIND CampaignData");
		return null;
	}

	/// <summary>
	/// Locked entries are not saved; on load they come back from reference defaults.
	/// </summary>
	public static JSONObject Save()
	{
		JSONArray jSONArray = new JSONArray();
		for (int i = 0; i < listCampaigns.Count; i++)
		{
			if (listCampaigns[i].isUnlock)
			{
				jSONArray.Add(listCampaigns[i].Save());
			}
		}
		JSONObject jSONObject = new JSONObject();
		jSONObject.Add("campaignData", jSONArray);
		return jSONObject;
	}
}
