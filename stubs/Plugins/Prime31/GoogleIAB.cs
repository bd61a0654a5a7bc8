// Stand-in for Prime31's Google Play in-app billing: the store knows every product asked for (its price as the replies
// folder's store.json gives it), the player owns none, and no purchase is paid, unless a test's own call makes it so.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }

	public string packageName;
	public string orderId;
	public string productId;
	public string developerPayload;
	public string type;
	public long purchaseTime;
	public GooglePurchaseState purchaseState;
	public string purchaseToken;
	public string signature;
	public string originalJson;
}

public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string type;
	public string description;
	public string productId;
	public string priceCurrencyCode;
	public long priceAmountMicros;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void InventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
	internal static void PurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
	internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	internal static void ConsumeSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
}

public static class GoogleIAB
{
	// Billing response code for a purchase the user did not complete.
	public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

	static readonly List<GoogleSkuInfo> testSkus = new List<GoogleSkuInfo>();
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static bool testPaid;
	static int orderCount;

	// For tests only: a new store with this product list, where purchases get paid or not.
	public static void SetTestStore(List<GoogleSkuInfo> skus, bool purchasesPaid)
	{
		owned.Clear();
		orderCount = 0;
		testSkus.Clear();
		if (skus != null) testSkus.AddRange(skus);
		testPaid = purchasesPaid;
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.BillingSupported();
	}

	// Answers with the owned purchases and each product asked for: a test's own product, else the product with the
	// price that store.json ({"<productId>": {"price": "$4.99", "priceCurrencyCode": "USD", "priceAmountMicros": 4990000}})
	// gives, if any.
	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> found = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			found.Add(testSkus.Find(s => s.productId == sku) ?? StoreProduct(sku));
		}
		GoogleIABManager.InventorySucceeded(new List<GooglePurchase>(owned), found);
	}

	static GoogleSkuInfo StoreProduct(string sku)
	{
		GoogleSkuInfo info = new GoogleSkuInfo();
		info.productId = sku;
		info.type = "inapp";
		string file = string.IsNullOrEmpty(Sfs2X.SmartFox.RepliesFolder) ? null : Path.Combine(Sfs2X.SmartFox.RepliesFolder, "store.json");
		if (file == null || !File.Exists(file))
		{
			return info;
		}
		using (JsonDocument store = JsonDocument.Parse(File.ReadAllText(file)))
		{
			JsonElement product;
			if (store.RootElement.TryGetProperty(sku, out product))
			{
				info.price = product.GetProperty("price").GetString();
				info.priceCurrencyCode = product.GetProperty("priceCurrencyCode").GetString();
				info.priceAmountMicros = product.GetProperty("priceAmountMicros").GetInt64();
			}
		}
		return info;
	}

	public static void purchaseProduct(string sku)
	{
		purchaseProduct(sku, "");
	}

	public static void purchaseProduct(string sku, string developerPayload)
	{
		if (!testPaid)
		{
			GoogleIABManager.PurchaseFailed("User canceled.", BILLING_RESPONSE_RESULT_USER_CANCELED);
			return;
		}
		orderCount++;
		GooglePurchase p = new GooglePurchase();
		p.orderId = "TEST." + orderCount;
		p.productId = sku;
		p.developerPayload = developerPayload;
		p.type = "inapp";
		p.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
		p.purchaseToken = "token." + orderCount;
		p.signature = "";
		p.originalJson = "{\"orderId\":\"" + p.orderId + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0,\"purchaseToken\":\"" + p.purchaseToken + "\",\"developerPayload\":\"" + developerPayload + "\"}";
		owned.Add(p);
		GoogleIABManager.PurchaseSucceeded(p);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p = owned.Find(o => o.productId == sku);
		if (p == null)
		{
			GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
			return;
		}
		owned.Remove(p);
		GoogleIABManager.ConsumeSucceeded(p);
	}
}
