// The game's wrapper over Google Play billing (GoogleIAB): the gem products, their store info and the purchase flow.
using System.Collections.Generic;
using UnityEngine;

public class InAppBillingAndroid
{
	private const string PUBLIC_KEY = "BILLING_PUBLIC_KEY_PLACEHOLDER";

	// The store ids of the five gem packs, in the shop's order.
	public static string[] strGems = new string[]
	{
		"com.lanrerix.gems.pile",
		"com.lanrerix.gems.bag",
		"com.lanrerix.gems.sack",
		"com.lanrerix.gems.box",
		"com.lanrerix.gems.chest",
	};

	// The store's info of each gem pack, in the order of strGems, once the store has answered.
	public static GoogleSkuInfo[] inAppGemData = new GoogleSkuInfo[0];

	private static bool isInitialized = false;

	private static void InitBilling()
	{
		if (isInitialized)
		{
			return;
		}
		isInitialized = true;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
		GoogleIAB.init(PUBLIC_KEY);
	}

	public static void RequestProductsInfo()
	{
		InitBilling();
		GoogleIAB.queryInventory(strGems);
	}

	public static void purchaseProduct(string productId)
	{
		InitBilling();
		Global.isPurchasing = true;
		GoogleIAB.purchaseProduct(productId);
	}

	public static GoogleSkuInfo Find(string productId)
	{
		int index = FindIndex(productId);
		return index >= 0 ? inAppGemData[index] : null;
	}

	public static int FindIndex(string productId)
	{
		for (int i = 0; i < inAppGemData.Length; i++)
		{
			if (inAppGemData[i] != null && inAppGemData[i].productId == productId)
			{
				return i;
			}
		}
		return -1;
	}

	private static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		GoogleSkuInfo[] data = new GoogleSkuInfo[strGems.Length];
		bool foundAll = true;
		for (int i = 0; i < strGems.Length; i++)
		{
			data[i] = skus.Find(s => s.productId == strGems[i]);
			foundAll &= data[i] != null;
		}
		inAppGemData = data;
		Global.isInappBillingAvailable = foundAll;

		// Paid packs that were never handed to the server go to it now.
		foreach (GooglePurchase purchase in purchases)
		{
			HandOverPurchase(purchase);
		}
		if (UIShopTreasure.Instance != null && foundAll)
		{
			UIShopTreasure.Instance.InitInAppPurchase();
		}
	}

	private static void QueryInventoryFailed(string error)
	{
		Debug.Log("InAppBillingAndroid: no product info: " + error);
		Global.isInappBillingAvailable = false;
	}

	private static void PurchaseSucceeded(GooglePurchase purchase)
	{
		Global.isPurchasing = false;
		HandOverPurchase(purchase);
	}

	// The server verifies the receipt; PurchaseManager keeps it until the server has answered.
	private static void HandOverPurchase(GooglePurchase purchase)
	{
		if (SFSConnector.Self != null)
		{
			SFSConnector.Self.Purchase(purchase);
		}
		GoogleIAB.consumeProduct(purchase.productId);
	}

	private static void PurchaseFailed(string error, int response)
	{
		Debug.Log("InAppBillingAndroid: purchase failed (" + response + "): " + error);
		Global.isPurchasing = false;
		UIShopTreasure.StopPurchaseGemAction();
	}
}
