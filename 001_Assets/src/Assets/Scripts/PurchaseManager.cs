// Keeps the purchase receipts the server has not confirmed yet (in PlayerPrefs) and sends them again through SFSConnector.PurchaseAgain.
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class PurchaseManager
{
	private const string PREFS_KEY = "PendingPurchases";

	private static List<string> pending = new List<string>();

	public static void Init()
	{
		pending.Clear();
		JSONArray saved = JSONArray.Parse(PlayerPrefs.GetString(PREFS_KEY, "[]"));
		if (saved != null)
		{
			for (int i = 0; i < saved.Length; i++)
			{
				if (saved[i].Obj != null)
				{
					pending.Add(saved[i].Obj.ToString());
				}
			}
		}
	}

	public static void Add(string transaction)
	{
		if (IndexOf(transaction) < 0)
		{
			pending.Add(transaction);
			Save();
		}
	}

	public static void Remove(string transaction)
	{
		int index = IndexOf(transaction);
		if (index >= 0)
		{
			pending.RemoveAt(index);
			Save();
		}
	}

	// When the connection is free, the oldest unconfirmed receipt goes to the server again.
	public static void Check()
	{
		if (pending.Count == 0 || SFSConnector.Self == null || !SFSConnector.Self.IsLoggedIn() || SFSConnector.Self.isWaitingPurchaseCallback)
		{
			return;
		}
		SFSConnector.Self.PurchaseAgain(pending[0]);
	}

	// Receipts are the same when their orders are: the server's copy is written differently.
	private static int IndexOf(string transaction)
	{
		string orderId = GetOrderId(transaction);
		for (int i = 0; i < pending.Count; i++)
		{
			if (pending[i] == transaction || (orderId != null && GetOrderId(pending[i]) == orderId))
			{
				return i;
			}
		}
		return -1;
	}

	private static string GetOrderId(string transaction)
	{
		JSONObject json = JSONObject.Parse(transaction);
		if (json == null)
		{
			return null;
		}
		JSONObject original = json.GetObject("originalJson");
		if (original == null || !original.ContainsKey("orderId"))
		{
			return null;
		}
		return original.GetString("orderId");
	}

	private static void Save()
	{
		JSONArray array = new JSONArray();
		// Kept as objects: the JSON writer does not escape the quotes of a text value.
		foreach (string transaction in pending)
		{
			array.Add(JSONObject.Parse(transaction));
		}
		PlayerPrefs.SetString(PREFS_KEY, array.ToString());
		PlayerPrefs.Save();
	}
}
